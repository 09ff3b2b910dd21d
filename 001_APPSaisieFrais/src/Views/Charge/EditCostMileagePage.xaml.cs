/*
 * Records a mileage expense: the user enters a distance, and a per-kilometre rate for the selected
 * country, fetched from the web service, is multiplied into the total field. Submitting checks the
 * comment, the date and the required fields, then builds a PostCharges and posts it. The reply's
 * first character decides between a network error, a server message and success. The field
 * mileageAllowances is shared state: the country and kilometre handlers set it, and
 * CalculateMileageAmount reads it. The view model must exist before prepare_ui, which reads its
 * Resources and subscribes to its Countries.
 */
using System;
using System.Collections.Generic;
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Services;
using APPSaisieFrais.ViewModels.Charge;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using LIBSaisieFrais.Models;
using System.Linq;
using System.Globalization;

namespace APPSaisieFrais.Views.Charge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCostMileagePage : ContentPage
    {
        /// <summary>
        /// Binding context for the page; it supplies the localized Resources and the Countries
        /// collection used by the picker.
        /// </summary>
        MileageCostViewModel viewModel;

        /// <summary>
        /// Per-kilometre rate for the selected country; zero means it has not been fetched yet.
        /// </summary>
        private float mileageAllowances;

        public EditCostMileagePage()
        {
            InitializeComponent();

            if (viewModel == null)
            {
                // Created before prepare_ui runs, because that method reads Resources and attaches
                // a handler to Countries.
                BindingContext = viewModel = new MileageCostViewModel();

            }
            prepare_ui();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Loads the countries; the CollectionChanged handler from prepare_ui then selects the
            // user's country.
            viewModel.LoadLowCountriesCommand.Execute(null);


        }

    
        async void AddMileageCost_Clicked(object sender, EventArgs e)
        {
            if (edtCommentaire.Text != null && edtCommentaire.Text.Length > 250)
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_MAXLENGTHCOMMENT"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            if (dateCost.Date > DateTime.Today)
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERRDATE"]);
                return;
            }

            // A date more than 90 days back asks for confirmation, for example today minus 91
            // days; cancelling stops the submission.
            if ((DateTime.Today - dateCost.Date).TotalDays > 90)
            {
                if (await UserDialogs.Instance.ConfirmAsync(viewModel.Resources["EDITCOSTPAGE_CONFIRMOLDDATE"],
                                                            viewModel.Resources["BTN_CONFIRM"],
                                                            viewModel.Resources["BTN_VALID"],
                                                            viewModel.Resources["BTN_CANCEL"]) == false)
                    return;
            }

            // The total is empty when no distance was typed or the distance could not be parsed.
            if (string.IsNullOrEmpty(numberKms.Text) || string.IsNullOrEmpty(totalttc.Text))
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERRINCOMPLETE"]);
                return;
            }

            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);

            // The amount is parsed with the invariant culture after commas become dots, so "12,5"
            // becomes 12.5 whatever the device culture.
            var post_Charges = new PostCharges()
            {
                idWorker = int.Parse(Application.Current.Properties["idWorker"].ToString()),
                idCategory = 1,
                idType = ((SubCategory)subCategory.SelectedItem).IdEnumChargeType,
                idCountry = ((LowCountry)country.SelectedItem).idCountry,
                dateCharge = dateCost.Date,
                amount = decimal.Parse(totalttc.Text.Replace(",", "."), CultureInfo.InvariantCulture)

            };

            var vatRate = 0f;
            // With a rate of 0 the net total equals the amount, so 30 gives 30 / 1 = 30 and a VAT
            // amount of 0.
            var total_HT = (float)post_Charges.amount / (vatRate + 1);
            post_Charges.VATamount = (decimal)(total_HT * vatRate);
            // The description puts the kilometre count before the user's comment.
            post_Charges.description = "Km saisis : " + numberKms.Text + " " + edtCommentaire.Text;

            var response = await WebServices.postChargesWithFile(post_Charges, new byte[1], null, null);

            // A reply starting with "$" is shown as a network failure; one starting with "#"
            // carries a server message, which is shown without the "#".
            if (response.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_NETWORK_FAIL"], viewModel.Resources["LBL_ERROR"], viewModel.Resources["LBL_VALID"]);
                return;
            }

            if (response.StartsWith("#") || response.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(response.Replace("#", ""), viewModel.Resources["LBL_ERROR"]);
                return;
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_SUCCESS"], viewModel.Resources["LBL_SUCCESS"], viewModel.Resources["BTN_VALID"]);
                // Clears the distance, total and comment after success; the date and the country
                // stay as they were.
                reset_ui();
                return;
            }


        }

        private void prepare_ui()
        {
            // Offers a single fixed subcategory and preselects it, so the submit cast always finds
            // a selection.
            var subCat = new SubCategory(1594, viewModel.Resources["MILEAGE_LBLCATEGORY"], 1000, 0);

            subCategory.ItemsSource = new List<SubCategory>() {
                 subCat
             };

            subCategory.SelectedItem = subCat;
            dateCost.Date = DateTime.Today;

            // Sélectionne le pays de l'user dans le picker, une fois les pays chargés.
            viewModel.Countries.CollectionChanged += (sender, e) => country.SelectedItem = viewModel.Countries.FirstOrDefault(country => country.name.Equals(SelectCountry.SelectCountryByCompany()));
        }

        private void reset_ui()
        {
            totalttc.Text = string.Empty;
            numberKms.Text = string.Empty;
            edtCommentaire.Text = string.Empty;
        }

        async void numberKms_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(numberKms.Text))
                return;

            // Reads the selected country, which the Countries handler sets once the list has
            // loaded.
            var idCountry = ((LowCountry)country.SelectedItem).idCountry;

            // Vérification que l'on a récupéré les info sur le taux de kms au national.
            if (mileageAllowances == 0)
                mileageAllowances = await WebDataServices.Instance.GetAsync<float>("/cost/mileageallowances?category=MILEAGE_COSTS&idCountry=" + idCountry);

            CalculateMileageAmount();
        }

        async void country_SelectedIndexChanged(object sender, EventArgs e)
        {
            var idCountry = ((LowCountry)country.SelectedItem).idCountry;

            // Refetches the rate for every country change, then recomputes the total for any
            // distance already entered.
            mileageAllowances = await WebDataServices.Instance.GetAsync<float>("/cost/mileageallowances?category=MILEAGE_COSTS&idCountry=" + idCountry);
            CalculateMileageAmount();
        }

        async void CalculateMileageAmount()
        {
            if (string.IsNullOrEmpty(numberKms.Text))
                return;

            float nbrKm;
            // Parses with the current culture; the total is rate times distance, so 0.5 × 120
            // gives 60.
            if (float.TryParse(numberKms.Text, out nbrKm))
                totalttc.Text = (mileageAllowances * nbrKm).ToString();
            else
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["MILEAGECOST_ERRNUMBERKM"], viewModel.Resources["LBL_ERROR"]);
        }
    }
}
