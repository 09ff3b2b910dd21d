/*
 * Loads the lookup lists that the expense-entry page binds to. Countries and categories are
 * fetched inside the constructor through the blocking Get call, so construction waits on both web
 * requests. The worker list loads only when LoadLowWorkerCommand runs. Each loader clears its
 * collection before fetching, so a failed call leaves that collection empty and shows an alert.
 * Subcategories are not cached here: GetSubCategories returns a fresh list to its caller.
 */
using Acr.UserDialogs;
using APPSaisieFrais.Helpers;
using LIBSaisieFrais.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace APPSaisieFrais.ViewModels
{
    public class EditCostPageViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Category> Categories { get; set; }

        public ObservableRangeCollection<SubCategory> SubCategories { get; set; }

        public ObservableRangeCollection<LowCountry> LowCountries { get; set; }

        /// <summary>
        /// Holds the workers other than the signed-in one, each wrapped in SelectableItem; it stays
        /// empty until LoadLowWorkerCommand runs.
        /// </summary>
        public ObservableRangeCollection<SelectableItem<LowWorker>> LowWorkers { get; set; }

        public Command LoadLowWorkerCommand { get; set; }

        public Command LoadCategoriesCommand { get; set; }

        public Command LoadSubCategoriesCommand { get; set; }

        public Command LoadLowCountriesCommand { get; set; }

        /// <summary>
        /// Date
        /// </summary>
        public DateTime Date = DateTime.Now;

        public EditCostPageViewModel()
        {
            Categories = new ObservableRangeCollection<Category>();
            SubCategories = new ObservableRangeCollection<LIBSaisieFrais.Models.SubCategory>();
            LowCountries = new ObservableRangeCollection<LowCountry>();
            LowWorkers = new ObservableRangeCollection<SelectableItem<LowWorker>>();

            // Countries load first, then categories, each one synchronously, so both requests have
            // finished or shown their alert before the constructor returns.
            ExecuteLoadLowCountriesCommand();

            ExecuteLoadCategoriesCommand();

            LoadLowWorkerCommand = new Command(async () => await ExecuteLowWorkerCommand());
        }

        /// <summary>
        /// IsBusy is reset after the catch rather than in a finally, and because the catch takes
        /// every Exception, it is cleared after both success and failure.
        /// </summary>
        void ExecuteLoadCategoriesCommand()
        {
            IsBusy = true;
            try
            {
                Categories.Clear();
                // The company id comes from the app language: "FR", or none yet (French is the
                // default), maps to 1, and any other language, including "ES", maps to 2.
                long idCompany = (App.CurrentLanguage ?? "FR").Equals("FR") ? 1 : 2;
                // With French this requests "/cost/categories?idCompany=1"; with Spanish it
                // requests "/cost/categories?idCompany=2".
                List<Category> list = WebDataServices.Instance.Get<List<Category>>("/cost/categories?idCompany=" + idCompany);
                Categories.ReplaceRange(list);
            }
            catch (Exception exception)
            {
                UserDialogs.Instance.Alert("Impossible de charger les données : " + exception.Message, "Erreur");
            }
            IsBusy = false;
        }

        void ExecuteLoadLowCountriesCommand()
        {
            IsBusy = true;
            try
            {
                LowCountries.Clear();
                List<LowCountry> list = WebDataServices.Instance.Get<List<LowCountry>>("/cost/countries");               
                LowCountries.ReplaceRange(list);
            }
            catch (Exception exception)
            {
                UserDialogs.Instance.Alert("Impossible de charger les données : " + exception.Message, "Erreur");
            }
            IsBusy = false;
        }

        /// <summary>
        /// Fetches every worker asynchronously, drops the signed-in one and publishes the rest as
        /// SelectableItem rows.
        /// </summary>
        async Task ExecuteLowWorkerCommand()
        {
            try
            {
                LowWorkers.Clear();
                List<LowWorker> list = await WebDataServices.Instance.GetAsync<List<LowWorker>>("/cost/workers");

                // The stored value must be a boxed long; a missing key or another numeric type
                // throws, and the catch below turns that into an alert.
                long idWorker = (long)Application.Current.Properties["idWorker"];
                // Find returns the first match and Remove deletes one occurrence, so only a single
                // entry for the current worker is removed.
                list.Remove(list.Find(a => a.idWorker.Equals(idWorker)));

                List<SelectableItem<LowWorker>> selectableWorkers = new List<SelectableItem<LowWorker>>();
                foreach (LowWorker item in list)
                {
                    selectableWorkers.Add(new SelectableItem<LowWorker>(item));
                }
                LowWorkers.ReplaceRange(selectableWorkers);
            }
            catch (Exception exception)
            {
                await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
            }
        }

        /// <summary>
        /// There is no catch here, so a failed request surfaces as an exception at the caller's
        /// await; the result is returned, not stored in SubCategories.
        /// </summary>
        public async Task<List<SubCategory>> GetSubCategories(long idCompany)
        {
            return await WebDataServices.Instance.GetAsync<List<SubCategory>>("/cost/subcategories?idCompany=" + idCompany);
        }
    }
}
