/*
 * Serves as a home screen: it binds a view model, hides one button based on a stored
 * "registration" property, and routes each button tap to a different page. Every handler builds a
 * new page instance and pushes it onto the navigation stack.
 */
using APPSaisieFrais.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
            // Set before InitializeComponent so the bindings created from the XAML already see
            // this view model.
            BindingContext = new HomePageViewModel();

            InitializeComponent();

            // As in the menu, this check hides the button only when the key is present with an
            // empty value; a missing key keeps it.
            if (Application.Current.Properties.ContainsKey("registration") && string.IsNullOrEmpty(Application.Current.Properties["registration"].ToString()))
            {
                btnKM.IsVisible = false;
            }

        }

        /// <summary>
        /// Each tap pushes a newly built page, so going back returns here.
        /// </summary>
        private async void ButtonCost_Clicked(object sender, System.EventArgs e)
        {
            var vp = new Views.Home.ListCostPage();

            await Navigation.PushAsync(vp);
        }
        private async void ButtonFDR_Clicked(object sender, System.EventArgs e)
        {
            var vp = new Views.Roadmap.RoadMapWeek();

            await Navigation.PushAsync(vp);
        }

        private async void ButtonKm_Clicked(object sender, System.EventArgs e)
        {
            var vp = new Views.Home.EditKmPage();

            await Navigation.PushAsync(vp);
        }

        /// <summary>
        /// Same pattern as the other handlers, targeting the mileage cost editor.
        /// </summary>
        private async void ButtonMileageCost_Clicked(object sender, System.EventArgs e)
        {
            var vp = new Views.Charge.EditCostMileagePage();

            await Navigation.PushAsync(vp);
        }

    }
}
