/*
 * Loads the signed-in worker's expenses from the web service and turns each one into a display row
 * with a lazily built image and a status translated for Spanish. The page passed to the
 * constructor is kept so that each load can write the total into the page's first toolbar item.
 * LoadCostsCommand drives the whole flow. The total is recomputed in a finally block, so it is
 * refreshed even when the request fails.
 */
using Acr.UserDialogs;
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Views.Home;
using LIBSaisieFrais.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace APPSaisieFrais.ViewModels
{

    public class ListCostViewModel : BaseViewModel
    {
        /// <summary>
        /// Its first toolbar item receives the total text after every load attempt.
        /// </summary>
        private ListCostPage lcp;

        public ObservableRangeCollection<CostCustom> Costs { get; set; }

        /// <summary>
        /// These are the rows that are filled and displayed; the list is rebuilt as a whole on each
        /// load.
        /// </summary>
        public ObservableRangeCollection<CostWithImg> CostsWithImg { get; set; }

        public Command LoadCostsCommand { get; set; }

        public decimal TotalAmount { get; set; }

        public ListCostViewModel(ListCostPage lcp)
        {
            Costs = new ObservableRangeCollection<CostCustom>();
            CostsWithImg = new ObservableRangeCollection<CostWithImg>();

            LoadCostsCommand = new Command(async () => await ExecuteLoadCostsCommand());

            this.lcp = lcp;
        }

        async Task ExecuteLoadCostsCommand()
        {
            IsBusy = true;

            try
            {
                Costs.Clear();
                CostsWithImg.Clear();
                // Rows are built in a separate collection and handed over in one ReplaceRange
                // call.
                ObservableCollection<CostWithImg> costs = new ObservableCollection<CostWithImg>();

                // A missing or non-long idWorker throws, and the catch turns that into an alert
                // with an empty list.
                long idWorker = (long)Application.Current.Properties["idWorker"];
                List<CostCustom> costsList = await WebDataServices.Instance.GetAsync<List<CostCustom>>("/cost/charges?idWorker=" + idWorker);
                
                foreach (var item in costsList)
                {
                    // The image source creates a new MemoryStream over item.picture each time the
                    // image is loaded, so the bytes are read only when the view asks for them.
                    costs.Add(new CostWithImg
                    {
                        dateCharge = item.dateCharge,
                        title = item.title,
                        index = item.index,
                        amount = item.amount,
                        statut = translateStatus(item.statut),
                        image = Xamarin.Forms.ImageSource.FromStream(() => new System.IO.MemoryStream(item.picture))
                    });
                }
                CostsWithImg.ReplaceRange(costs);
            }
            catch (Exception exception)
            {
                await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
            }
            finally
            {
                // This runs even after a failed request; because both collections were cleared
                // first, a failure shows a total of 0. For example, amounts 12.50 and 7.25 give
                // "Total : 19.75 €", with the decimal formatted by the current culture.
                TotalAmount = 0;
                foreach (CostWithImg item in CostsWithImg)
                    TotalAmount += item.amount;
                // First throws if the page has no toolbar items.
                lcp.ToolbarItems.First().Text = "Total : " + TotalAmount.ToString() + " €";
                IsBusy = false;
            }         
        }
        /// <summary>
        /// Only when the app language is "ES" are the four known French statuses replaced by
        /// resource strings. Any other language or status comes back unchanged; for example,
        /// "Payée" stays "Payée" under French.
        /// </summary>
        string translateStatus(string source)
        {
            if (App.CurrentLanguage == "ES")
            {
                switch (source)
                {
                    case "En attente de paiement":
                        return Resources["LISTCOSTPAGE_LBLWAITINGPAY"];
                    case "Refusée":
                        return Resources["LISTCOSTPAGE_LBLREFUSED"];
                    case "Payée":
                        return Resources["LISTCOSTPAGE_LBLPAID"];
                    case "En attente de contrôle":
                        return Resources["LISTCOSTPAGE_TOCONTROL"];
                }
            }           

            return source;
        }

        /// <summary>
        /// A display row holding the fields copied from a CostCustom plus an ImageSource built from
        /// its picture bytes.
        /// </summary>
        public class CostWithImg
        {
            public string dateCharge { get; set; }

            public string title { get; set; }

            public string index { get; set; }

            public decimal amount { get; set; }

            public string statut { get; set; }

            public ImageSource image { get; set; }
        }
    }
}
