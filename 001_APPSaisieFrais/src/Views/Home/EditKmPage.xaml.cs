/*
 * A Xamarin.Forms page that shows the worker's assigned vehicle and lets them report a wrong
 * assignment or submit its mileage. The constructor fills the text boxes from values kept in
 * Application.Current.Properties. The registration button sends a wrong-vehicle email after the
 * user confirms. The mileage button checks the number entered, posts it through WebServices and
 * stamps the time of a successful post. OcrData is a plain holder of four string values.
 */
using Acr.UserDialogs;
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Resx;
using APPSaisieFrais.ViewModels;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using APPSaisieFrais.Services;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Home
{
    public class OcrData
    {
        #region Properties

        public string Total
        {
            get;
            set;
        }
        public string Date
        {
            get;
            set;
        }
        public string Time
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }

        #endregion
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditKmPage : ContentPage
    {
        #region Fields

        private HomePageViewModel viewModel;

        #endregion

        #region Constructors

        public EditKmPage()
        {
            InitializeComponent();

            viewModel = new HomePageViewModel();
            this.BindingContext = viewModel;

            // Mileage is only prefilled when a registration is stored; without one, both boxes
            // keep their XAML defaults.
            if (Application.Current.Properties.ContainsKey("registration"))
            {
                tbxRegistration.Text = Application.Current.Properties["registration"].ToString();

                if (Application.Current.Properties.ContainsKey("mileage"))
                {
                    tbxMileage.Text = Application.Current.Properties["mileage"].ToString();
                }
            }
        }

        #endregion

        #region Methods

        private async void Registration_Clicked(object sender, EventArgs e)
        {
            // Nothing is sent unless the user confirms the dialog.
            if (await UserDialogs.Instance.ConfirmAsync(viewModel.Resources["LBL_CONFIRM_SEND_MAIL"], "", viewModel.Resources["BTN_CONFIRM"], viewModel.Resources["BTN_CANCEL"]))
            {
                string result = "";
                string message = String.Format("{0} a informé comme quoi le véhicule qui lui est associé n'est pas le bon", Application.Current.Properties["name"]);
                // SendMail reports its outcome only through the out string, which the check below
                // inspects.
                Extension.SendMail("Information :  Erreur d'attribution de véhicule : " + Application.Current.Properties["registration"], message, AppResources.MAIL_BAD_VEHICLE, null, out result);

                // Any result containing "Succeed" counts as success; otherwise the raw result text
                // itself is shown as the error message.
                if (result.Contains("Succeed"))
                {
                    await DisplayAlert(viewModel.Resources["BTN_SUCCESS"], viewModel.Resources["LBL_MAIL_SENT"], viewModel.Resources["BTN_ACCEPT"]);
                }
                else
                {
                    await DisplayAlert(viewModel.Resources["LBL_ERROR"], result, viewModel.Resources["BTN_ACCEPT"]);
                }
            }            
        }

        private async void Mileage_Clicked(object sender, EventArgs e)
        {
            // Empty input and unparsable input both show the same MILEAGE_INFO warning and return
            // before any request is made. For example, "12500" parses to 12500, while "12 500"
            // fails int.TryParse under its default integer style.
            if (string.IsNullOrEmpty(tbxMileage.Text))
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["MILEAGE_INFO"], viewModel.Resources["BTN_WARNING"],viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            int idWorker = Convert.ToInt32(Application.Current.Properties["idWorker"]);
            int mileage;
            if (!int.TryParse(tbxMileage.Text, out mileage))
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["MILEAGE_INFO"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }
            string registration = Application.Current.Properties["registration"].ToString();
            
            string jsonResult = await WebServices.postMileage(idWorker, mileage, registration);

            // A response containing '#' or '$' anywhere is treated as a failure; any other text
            // counts as success.
            if (jsonResult.Contains("#") || jsonResult.Contains("$"))
            {
                // HideLoading runs in both branches before the alert is awaited.
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["MILEAGE_INFO_ERROR"], viewModel.Resources["LBL_ERROR"]);               
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["MILEAGE_INFO_SUCCESS"], viewModel.Resources["BTN_SUCCESS"], viewModel.Resources["BTN_ACCEPT"]);
                // The time is recorded only after a successful post, so a failed post leaves any
                // earlier lastEditKm value unchanged.
                Application.Current.Properties["lastEditKm"] = DateTime.Now;
            }
        }

        #endregion

    }
}
