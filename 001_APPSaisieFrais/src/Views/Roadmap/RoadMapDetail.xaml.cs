/*
 * Code-behind for a Xamarin.Forms page that shows the details of one roadmap service. The
 * constructor builds a view model for the given service id, sets it as the binding context, and
 * subscribes three handlers that show information alerts when the view model raises its events.
 * When the page appears, details load only if none are held yet. Most toolbar handlers read the
 * first entry of CurrentDetails to open a procedure link or dial a phone number, and show a
 * localized alert when that value is empty. The other toolbar items run report commands, and
 * tapping a row opens a list page for that row's service.
 */
using System;
using System.Linq;

using APPSaisieFrais.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LIBSaisieFrais.Models;

using Xamarin.Essentials;
using APPSaisieFrais.Helpers;

namespace APPSaisieFrais.Views.Roadmap
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RoadMapDetail : ContentPage
	{
		RoadMapDetailViewModel viewModel;
		public ListView ListView { get; private set; }
		public RoadMapDetail(int idServices)
		{
			InitializeComponent();
			if (viewModel == null)
			{
				viewModel = new RoadMapDetailViewModel(this, idServices);
				BindingContext = viewModel;
			}

            // The view model also receives this page, and these subscriptions remain attached for
            // as long as both objects live.
            viewModel.lastInventory += LastInventory;
             viewModel.informationSupp += Informationsupp;
             viewModel.previsite += Previsite;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing(); 
			// Loading only when the collection is empty means that coming back to this page, for
			// example from RoadMapDetailList, keeps the loaded details instead of fetching them
			// again.
			if (viewModel.CurrentDetails.Count == 0)
                viewModel.LoadCurrentDetailsCommand.Execute(null);
        }
        /// <summary>
        /// Each alert takes its title, message and button text from the view model's Resources
        /// lookup by key. Only the message key differs between the three event handlers.
        /// </summary>
        public void LastInventory(object sender, EventArgs e)
        {
            DisplayAlert(viewModel.Resources["BTN_INFO"], viewModel.Resources["ROADMAPDETAIL_FIRSTINVENTORY"], viewModel.Resources["BTN_ACCEPT"]);
        }
       public void Informationsupp(object sender, EventArgs e)
        {
            DisplayAlert(viewModel.Resources["BTN_INFO"], viewModel.Resources["ROADMAPDETAIL_APPELPREPA"], viewModel.Resources["BTN_ACCEPT"]);
        }
        public void Previsite(object sender, EventArgs e)
        {
            DisplayAlert(viewModel.Resources["BTN_INFO"], viewModel.Resources["ROADMAPDETAIL_PREVISIT"], viewModel.Resources["BTN_ACCEPT"]);
        }

        /// <summary>
        /// With no details, nothing happens. Only the first detail is read. The emptiness check
        /// uses procedureFolderName, but the Uri opened in the browser is built from the separate
        /// procedureFolderNameLien field.
        /// </summary>
        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            if (this.viewModel.CurrentDetails.Count() > 0)
            {
                if (string.IsNullOrEmpty(viewModel.CurrentDetails?.First()?.procedureFolderName))
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(this.viewModel.Resources["ROADMAPDETAIL_PROCEDUREELBLERR"], this.viewModel.Resources["ROADMAPDETAIL_PROCEDURELBL"], this.viewModel.Resources["BTN_ACCEPT"]);
                else
                    await Browser.OpenAsync(new Uri((viewModel.CurrentDetails?.First()?.procedureFolderNameLien)));
            }
        }

        /// <summary>
        /// Uses the same first-detail pattern as the procedure button, but hands numPhoneCustomers
        /// to the Xamarin.Essentials PhoneDialer instead of opening a browser.
        /// </summary>
        private void ToolbarItem_Clicked_Mag(object sender, EventArgs e)
        {
            if (this.viewModel.CurrentDetails.Count() > 0)
            {
                if (String.IsNullOrEmpty(viewModel.CurrentDetails?.First()?.numPhoneCustomers))
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERLBLERR"], this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERLBL"], this.viewModel.Resources["BTN_ACCEPT"]);
                else
                    PhoneDialer.Open((viewModel.CurrentDetails?.First()?.numPhoneCustomers));
            }
        }

        /// <summary>
        /// Checks and dials the contact's mobile number, numTelMobileContact, taken from the first
        /// detail.
        /// </summary>
        private void ToolbarItem_Clicked_ContactMag(object sender, EventArgs e)
        {
            if (this.viewModel.CurrentDetails.Count() > 0)
            {
                if (String.IsNullOrEmpty(viewModel.CurrentDetails?.First()?.numTelMobileContact))
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERCONTACTLBLERR"], this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERCONTACTLBL"], this.viewModel.Resources["BTN_ACCEPT"]);
                else
                    PhoneDialer.Open((viewModel.CurrentDetails?.First()?.numTelMobileContact));
            }
        }

        /// <summary>
        /// Checks and dials cMallnumMobileCustomers, taken from the first detail.
        /// </summary>
        private void ToolbarItem_Clicked_CentreCommercial(object sender, EventArgs e)
        {
            if (this.viewModel.CurrentDetails.Count() > 0)
            {
                if (String.IsNullOrEmpty(viewModel.CurrentDetails?.First()?.cMallnumMobileCustomers))
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(this.viewModel.Resources["ROADMAPDETAIL_MALLLBLERR"], this.viewModel.Resources["ROADMAPDETAIL_MALLLBL"], this.viewModel.Resources["BTN_ACCEPT"]);
                else
                    PhoneDialer.Open(viewModel.CurrentDetails?.First().cMallnumMobileCustomers);
            }
        }
        /// <summary>
        /// Performs the same check and dial on numPhoneCustomers as ToolbarItem_Clicked_Mag, for a
        /// different control.
        /// </summary>
        private void customerCall_Clicked(object sender, EventArgs e)
        {
            if (this.viewModel.CurrentDetails.Count() > 0)
            {
                if (string.IsNullOrEmpty(viewModel.CurrentDetails?.First()?.numPhoneCustomers))
                    Acr.UserDialogs.UserDialogs.Instance.AlertAsync(this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERLBLERR"], this.viewModel.Resources["ROADMAPDETAIL_CUSTOMERLBL"], this.viewModel.Resources["BTN_ACCEPT"]);
                else
                    PhoneDialer.Open(viewModel.CurrentDetails?.First().numPhoneCustomers);
            }
        }

        /// <summary>
        /// Each of these three handlers only executes a view model command with a null parameter;
        /// any loading or alerting happens inside the view model.
        /// </summary>
        private void ToolbarItem_Clicked_Prepa(Object sender, EventArgs e)
        {
            this.viewModel.LoadGetReportsAppelPrepaCommand.Execute(null);
        }

        private void ToolbarItem_Clicked_lastInventory(Object sender, EventArgs e)
        {
            this.viewModel.LoadGetReportsLastInventoryCommand.Execute(null);
        }

        private void ToolbarItem_Clicked_previsite(Object sender, EventArgs e)
        {
            this.viewModel.LoadGetReportsPrevisiteCommand.Execute(null);
        }
        /// <summary>
        /// The tapped item is cast to CurrentDetailEffective, so an item of any other type throws
        /// InvalidCastException. Its idServices value is cast to int to construct the pushed page.
        /// </summary>
        private async void CurrentDetail_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CurrentDetailEffective currentDetail = (CurrentDetailEffective)e.Item;
            var roadMapDetailList = new RoadMapDetailList((int)currentDetail.idServices);
            await Navigation.PushAsync(roadMapDetailList);
        }
    }
}
