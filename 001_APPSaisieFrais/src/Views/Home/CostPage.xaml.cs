/*
 * Shows one expense record fetched from the server in read-only form and lets the user delete it.
 * The constructor creates the view model that supplies localized texts, starts the asynchronous
 * load, and keeps the list page it came from so the back button can return to it. GetData fills
 * each picker with a one-item list holding the record's own value, fills the text fields and the
 * picture, and adds a tap on the picture that toggles between a small and an enlarged view.
 * Deletion asks for confirmation, sends the item name shown on the page to the server, and on
 * success opens a fresh list page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using APPSaisieFrais.ViewModels;
using LIBSaisieFrais.Models;
using System.Collections.Generic;
using APPSaisieFrais.Helpers;
using Acr.UserDialogs;
using System.IO;
using APPSaisieFrais.Services;

namespace APPSaisieFrais.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CostPage : ContentPage
    {
        private HomePageViewModel viewModel;
        private ListCostPage lcp;

        public CostPage(string index, ListCostPage lcp)
        {
            InitializeComponent();

            // In a new instance viewModel is still null, so this always creates it; it must exist
            // before GetData runs, because the loading and error texts come from its Resources.
            if (viewModel == null)
            {
                BindingContext = viewModel = new HomePageViewModel();
            }
            // GetData is async void, so the constructor returns before the data arrives; lcp is
            // stored afterwards, and only the back button reads it.
            GetData(index);
            this.lcp = lcp;
        }

        public async void GetData(string index)
        {
            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"]);
            // The company id sent to the server follows the app language: 1 for "FR" or none yet
            // (French is the default), 2 for any other.
            var currentCompany = (App.CurrentLanguage ?? "FR").Equals("FR") ? 1 : 2;
            LIBSaisieFrais.Models.CostPage costPage;
            try
            {
                costPage = await WebDataServices.Instance.GetAsync<LIBSaisieFrais.Models.CostPage>("/cost/cost?index="+ index + "&idCompany="+ currentCompany);
            }
            catch (Exception)
            {
                costPage = null;
            }

            // A failed fetch or an empty answer leaves the page empty with a notice.
            if (costPage == null)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(viewModel.Resources["LBL_FAILLOADDATA"]);
                return;
            }

            // Each picker gets a list holding only the stored value, so it can display and select
            // that value and offers no other choice.
            List<Category> categories = new List<Category>() { costPage.category};
            List<SubCategory> subCategories = new List<SubCategory>() { costPage.subCategory};
            List<LowCountry> Countries = new List<LowCountry>() { costPage.country};

            category.ItemsSource = categories;
            subCategory.ItemsSource = subCategories;
            country.ItemsSource = Countries;

            category.SelectedItem = costPage.category;
            subCategory.SelectedItem = costPage.subCategory;
            country.SelectedItem = costPage.country;
            totalttc.Text = costPage.amount.ToString();
            edtCommentaire.Text = costPage.description;
            dateDepense.Date = costPage.dateCharge;
            itemName.Text = costPage.indexName;
            // The factory builds a new MemoryStream over the same picture bytes each time the
            // image asks for a stream.
            thumbnail.Source = ImageSource.FromStream(() => new MemoryStream(costPage.picture)); 

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // A width request of 220 marks the small state. A tap there enlarges the picture
                // to 700 by 420 across three columns and removes the name label. The next tap
                // returns it to 220 by 250 across two columns and puts the label back at row 0,
                // column 2.
                if (((Image)sender).WidthRequest == 220)
                {
                    thumbnail.WidthRequest = 700;
                    thumbnail.HeightRequest = 420;
                    itemName.IsVisible = false;
                    controlGrid.Children.Remove(itemName);
                    Grid.SetColumnSpan(thumbnail, 3);
                }
                else
                {
                    Grid.SetColumnSpan(thumbnail, 2);
                    controlGrid.Children.Add(itemName);
                    Grid.SetColumn(itemName, 2);
                    Grid.SetRow(itemName, 0);
                    thumbnail.WidthRequest = 220;
                    thumbnail.HeightRequest = 250;
                    itemName.IsVisible = true;
                }
             };
            thumbnail.GestureRecognizers.Add(tapGestureRecognizer);

            UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Returning true cancels the default back navigation; the stored list page is pushed again
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            Navigation.PushAsync(lcp, true);
            return true;
        }

        private async void DeleteCost_Clicked(object sender, EventArgs e)
        {
            ConfirmConfig confirmConfig = new ConfirmConfig();
            confirmConfig.SetMessage(viewModel.Resources["COSTPAGE_LBLDELETE"]);
            confirmConfig.SetTitle(viewModel.Resources["BTN_WARNING"]);
            confirmConfig.SetOkText(viewModel.Resources["BTN_CONFIRM"]);
            confirmConfig.SetCancelText(viewModel.Resources["BTN_CANCEL"]);

            if (await UserDialogs.Instance.ConfirmAsync(confirmConfig))
            {
                // The record to delete is identified by the name label's text, which GetData set
                // from the record's indexName.
                DeleteCost(itemName.Text);
            }
        }

        private async void DeleteCost(string itemName)
        {
            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"]);
            string result = await WebServices.deleteCharges(itemName);

            // A reply starting with "$" is reported as a network failure, with the localized
            // message in place of the reply text.
            if (result.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_NETWORK_FAIL"], viewModel.Resources["LBL_ERROR"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            // A "#" prefix carries a server error message, which is shown with the "#" marks
            // removed; any other reply counts as a successful delete.
            if (result.StartsWith("#") || result.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(result.Replace("#", ""), viewModel.Resources["LBL_ERROR"], viewModel.Resources["BTN_ACCEPT"]);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(viewModel.Resources["COSTPAGE_LBLDELETESUCCESS"], viewModel.Resources["BTN_SUCCESS"], viewModel.Resources["BTN_ACCEPT"]);
                // A new list page is pushed rather than the stored one, so the list is built again
                // after the delete.
                var listCostPage = new ListCostPage();
                await Navigation.PushAsync(listCostPage, true);
            }
        }
    }
}
