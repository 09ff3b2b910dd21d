/*
 * Fetches the entries for one service and prepares them for display: names are joined, the planned
 * time is formatted and rows get alternating background colors. The service id is fixed at
 * construction and captured by LoadCurrentDetailsListCommand, which performs the whole load.
 * IsBusy covers the request and is cleared in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APPSaisieFrais.Views.Roadmap;
using LIBSaisieFrais.Models;
using Xamarin.Forms;
using Acr.UserDialogs;
using APPSaisieFrais.Helpers;

namespace APPSaisieFrais.ViewModels
{
    public class RoadMapDetailListViewModel : BaseViewModel
    {
        public RoadMapDetailListViewModel rmdl;
        private RoadMapDetailList roadMapDetailList;
        private int idServices;
        /// <summary>
        /// Row counter for the color alternation; it is reset to 0 after the loop so each load
        /// starts on the first color.
        /// </summary>
        int i=0;
        public ObservableRangeCollection<CurrentDetailsEffectiveList> CurrentDetailsEffectiveLists { get; set; }
        public Command LoadCurrentDetailsListCommand { get; set; }

        public RoadMapDetailListViewModel(RoadMapDetailList roadMapDetailList, int idServices)
        {
            CurrentDetailsEffectiveLists = new ObservableRangeCollection<CurrentDetailsEffectiveList>();
            LoadCurrentDetailsListCommand = new Command(async () => await ExecuteLoadCurrentDetailsListCommand(idServices));
            this.roadMapDetailList = roadMapDetailList;
            this.idServices = idServices;
        }

        async Task ExecuteLoadCurrentDetailsListCommand(int idServices )
        {
            IsBusy = true;

            try
            {

                List<CurrentDetailsEffectiveList> currentDetailLists = await WebDataServices.Instance.GetAsync<List<CurrentDetailsEffectiveList>>("/roadmap/GetCurrentDetailEffectiveList?idServices="+ idServices);
                foreach (CurrentDetailsEffectiveList item in currentDetailLists) { 
                    // Name is overwritten with "Name Firstname", so reformatting the same objects
                    // again would repeat the first name.
                    item.Name=item.Name + " " + item.Firstname;
                    // Uses the current culture's short time format; for example, 08:30 shows as
                    // "08:30" under a 24-hour culture.
                    item.DatePlannedString=item.DatePlanned.ToShortTimeString();
                    // Even positions (0, 2, …) get the first color and odd positions the second,
                    // so rows one to three get "#dfe3f5", "#f2f4fb", "#dfe3f5".
                    int remainder = i % 2;
                    i++;
                    if (remainder == 0)
                    {
                        item.BackgroudColor = "#dfe3f5";
                    }
                    else
                    {
                        item.BackgroudColor = "#f2f4fb";
                    }
                }
                i = 0;

                // The list is published only after every row has been formatted, and a failed
                // request leaves the previous rows in place.
                CurrentDetailsEffectiveLists.ReplaceRange(currentDetailLists);
            }
            catch (Exception exception)
            {
                await UserDialogs.Instance.AlertAsync("Impossible de charger les données : " + exception.Message, "Erreur");
            }
            finally
            {
                IsBusy = false;
            }
        }


    }
}
