/*
 * Shows the roadmap detail entries for one service id, reloads them each time the page appears,
 * and, on tap, dials the entry's phone or shows a localized alert when it has none. The view model
 * gets the page and the id and supplies both the list and the texts.
 */
using APPSaisieFrais.ViewModels;
using Acr.UserDialogs;
using System.Linq;
using LIBSaisieFrais.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;

namespace APPSaisieFrais.Views.Roadmap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoadMapDetailList : ContentPage
    {
        public ListView ListView { get; private set; }
        RoadMapDetailListViewModel viewModel;
         

        public RoadMapDetailList(int idServices)
        {
            InitializeComponent();

            // A new page always starts with a null view model, so one is always created here.
            if (viewModel == null)
            {
                BindingContext = viewModel = new RoadMapDetailListViewModel(this, idServices);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning from the dialer refreshes the list.
            viewModel.LoadCurrentDetailsListCommand.Execute(null);
        }

        async void Currentappuis_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (CurrentDetailsEffectiveList)e.Item;
            // Taps do nothing while the view model's list is empty.
            if (viewModel.CurrentDetailsEffectiveLists.Count() > 0)
            {
                if (string.IsNullOrEmpty(item.Phone))
                    await UserDialogs.Instance.AlertAsync(viewModel.Resources["ROADMAPDETAIL_CUSTOMERCONTACTLBLERR"], viewModel.Resources["BTN_INFO"], viewModel.Resources["BTN_ACCEPT"]);
                else
                    PhoneDialer.Open(item.Phone);
            }
        }
    }
}
