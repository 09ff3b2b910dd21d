using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using APPSaisieFrais.Models;
using APPSaisieFrais.Views.Login;
using Xamarin.Forms;

namespace APPSaisieFrais.Views.Menu
{
    /// <summary>
    /// Side menu around the pages: the login page first, the menu closed to gestures until the
    /// worker signs in.
    /// </summary>
    [DesignTimeVisible(false)]
    public class MainPage : FlyoutPage
    {
        public MainPage()
        {
            FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
            IsGestureEnabled = false;
            Flyout = new MenuPage();
            Detail = new NavigationPage(new LoginPage());
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The menu is built again on opening, so it shows the worker who signed in since.
            if (propertyName == IsPresentedProperty.PropertyName && IsPresented)
                Flyout = new MenuPage();
        }

        public Task NavigateFromMenu(int id)
        {
            Page page;
            switch ((MenuItemType)id)
            {
                case MenuItemType.ListCost:
                    page = new Home.ListCostPage();
                    break;
                case MenuItemType.MileageCost:
                    page = new Charge.EditCostMileagePage();
                    break;
                case MenuItemType.EditKm:
                    page = new Home.EditKmPage();
                    break;
                case MenuItemType.RoadMap:
                    page = new Roadmap.RoadMapWeek();
                    break;
                default:
                    page = new HomePage();
                    break;
            }
            Detail = new NavigationPage(page);
            IsPresented = false;
            return Task.CompletedTask;
        }
    }
}
