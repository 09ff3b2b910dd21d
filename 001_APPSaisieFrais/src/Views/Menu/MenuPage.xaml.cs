/*
 * Builds the side menu: a view model supplies localized titles for five entries, the mileage-edit
 * entry is dropped when a stored "registration" value is empty, stored login and name are shown,
 * and a picked entry's id is passed as an int to the main page's navigation.
 */
using APPSaisieFrais.Models;
using APPSaisieFrais.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Menu
{
    [DesignTimeVisible(false)]
    public partial class MenuPage : ContentPage
    {
        List<HomeMenuItem> menuItems;
        HomePageViewModel viewModel;

        /// <summary>
        /// Re-evaluated on each access, so navigation uses whatever main page the application holds
        /// when an item is selected.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public MenuPage()
        {
            InitializeComponent();
            viewModel = new HomePageViewModel();
            menuItems = new List<HomeMenuItem>
            {
                new HomeMenuItem {Id = MenuItemType.HomePage,Title= viewModel.Resources["MENU_HOMEPAGE"]},
                new HomeMenuItem {Id = MenuItemType.ListCost,Title= viewModel.Resources["MENU_CHARGE"] },
                new HomeMenuItem {Id = MenuItemType.MileageCost,Title= viewModel.Resources["MENU_MILEAGECOST"]  },
                new HomeMenuItem {Id = MenuItemType.EditKm,Title= viewModel.Resources["MENU_MILEAGE"]},
                new HomeMenuItem {Id = MenuItemType.RoadMap,Title= viewModel.Resources["MENU_ROADMAP"] }
            };
            // A missing "registration" key keeps the entry; only a present key whose value prints
            // as empty removes it.
            if (Application.Current.Properties.ContainsKey("registration") && string.IsNullOrEmpty(Application.Current.Properties["registration"].ToString()))
            {
                menuItems.Remove(menuItems.FirstOrDefault(a => a.Id == MenuItemType.EditKm));
            }
            object login = "";
            object name = "";

            if (Application.Current.Properties.TryGetValue("login", out login))
            {
                lblEmail.Text = login.ToString();
                // The name is read only when a login exists, so a stored name alone is never
                // shown.
                if (Application.Current.Properties.TryGetValue("name", out name))
                {
                    LblName.Text = name.ToString();
                }
            }
            ListViewMenu.ItemsSource = menuItems;

            ListViewMenu.ItemSelected += async (sender, e) =>
            {
                // A null selection ends the handler without navigating.
                if (e.SelectedItem == null)
                    return;

                var id = (int)((HomeMenuItem)e.SelectedItem).Id;
                await RootPage.NavigateFromMenu(id);
            };
        }
    }
}
