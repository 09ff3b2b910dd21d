/*
 * Loads the company countries from the cost endpoint into a bindable collection, through one
 * command that clears the list, fetches the data and refills it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Acr.UserDialogs;
using LIBSaisieFrais.Models;
using APPSaisieFrais.Helpers;


namespace APPSaisieFrais.ViewModels.Charge
{
    class MileageCostViewModel : BaseViewModel
    {
        public ObservableRangeCollection<LowCountry> Countries
        {
            get; set;
        }

        public Command LoadLowCountriesCommand { get; set; }

        public MileageCostViewModel()
        {
           
            Countries = new ObservableRangeCollection<LowCountry>();

            // The load method catches its own exceptions and resets IsBusy in every case, so a
            // failed request does not fault the command's task.
            LoadLowCountriesCommand = new Command(async () => await ExecuteLoadLowCountriesCommand());

        }

        async Task ExecuteLoadLowCountriesCommand()
        {

            IsBusy = true;

            try
            {
                Countries.Clear();
                
                // If this request fails, the collection stays empty, because it was cleared before
                // the call.
                List<LowCountry> countries = await WebDataServices.Instance.GetAsync<List<LowCountry>>("/cost/companyCountries");

                Countries.ReplaceRange(countries);
               
            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync($"Impossible de charger les données : {ex.Message}", "Erreur");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
