/*
 * Shows four consecutive weeks as swipeable pages, each with a toolbar title and a list of day
 * rows bound to a collection on RoadMapWeekViewModel. InitializeComponent builds the pages in code
 * and the constructor makes the view model the binding context that the list bindings resolve
 * against. Each time the page appears, any collection still empty is loaded and the titles are
 * rebuilt. Tapping a row that carries a service id opens RoadMapDetail for that id.
 */
using System;
using APPSaisieFrais.Models;
using APPSaisieFrais.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Roadmap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoadMapWeek : CarouselPage
    {
        private RoadMapWeekViewModel viewModel;

        private CarouselPage RoadMapWeekView;
        private ToolbarItem title;
        private ListView CurrentWeeks;
        private ToolbarItem titleOne;
        private ListView CurrentWeeksOne;
        private ToolbarItem titleTwo;
        private ListView CurrentWeeksTwo;
        private ToolbarItem titleThree;
        private ListView CurrentWeeksThree;

        // Each week's day cell, built by DayCell.LoadDataTemplate.
        private readonly Func<object> LoadCurrentWeeksTemplate = new DayCell().LoadDataTemplate;
        /// <summary>
        /// Each list gets its own DayCell instance as the source of its template.
        /// </summary>
        private readonly Func<object> LoadCurrentWeeksOneTemplate = new DayCell().LoadDataTemplate;
        private readonly Func<object> LoadCurrentWeeksTwoTemplate = new DayCell().LoadDataTemplate;
        private readonly Func<object> LoadCurrentWeeksThreeTemplate = new DayCell().LoadDataTemplate;

        public RoadMapWeek()
        {
            InitializeComponent();
            if (viewModel == null)
            {
                // The view model receives this page, and the lists bind their ItemsSource through
                // this context by property name.
                BindingContext = viewModel = new RoadMapWeekViewModel(this);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Only empty collections are loaded, so coming back from the detail page does not
            // reload weeks already shown.
            if (viewModel.CurrentWeeks.Count == 0)
                viewModel.LoadCurrentWeeksCommand.Execute(null);

            if (viewModel.CurrentWeeksOne.Count == 0)
                viewModel.LoadCurrentWeeksOneCommand.Execute(null);

            if (viewModel.CurrentWeeksTwo.Count == 0)
                viewModel.LoadCurrentWeeksTwoCommand.Execute(null);

            if (viewModel.CurrentWeeksThree.Count == 0)
                viewModel.LoadCurrentWeeksThreeCommand.Execute(null);
            // Each title is the resource text plus the week number, for example "Week 12" if the
            // resource reads "Week".
            title.Text = viewModel.Resources["ROADMAPWEEK_TITLE"]+ " " +viewModel.numWeek.ToString();
            titleOne.Text = viewModel.Resources["ROADMAPWEEK_TITLE"] + " " + viewModel.numWeekOne.ToString();
            titleTwo.Text = viewModel.Resources["ROADMAPWEEK_TITLE"] + " " + viewModel.numWeekTwo.ToString();
            titleThree.Text = viewModel.Resources["ROADMAPWEEK_TITLE"] + " " + viewModel.numWeekThree.ToString();
        }
        private async void CurrentWeeks_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A service id of -1 marks a row with nothing to open, so the tap is ignored.
            CurrentWeek item = e.Item as CurrentWeek; if (item.idServices == -1) return;
            RoadMapDetail detailPage = new RoadMapDetail((int)item.idServices);
            await Navigation.PushAsync(detailPage);
        }

        private void InitializeComponent()
        {
            RoadMapWeekView = this;

            title = new ToolbarItem();
            CurrentWeeks = CreateWeekList("CurrentWeeks", LoadCurrentWeeksTemplate);
            Children.Add(CreateWeekPage(title, CurrentWeeks));

            titleOne = new ToolbarItem();
            CurrentWeeksOne = CreateWeekList("CurrentWeeksOne", LoadCurrentWeeksOneTemplate);
            Children.Add(CreateWeekPage(titleOne, CurrentWeeksOne));

            titleTwo = new ToolbarItem();
            CurrentWeeksTwo = CreateWeekList("CurrentWeeksTwo", LoadCurrentWeeksTwoTemplate);
            Children.Add(CreateWeekPage(titleTwo, CurrentWeeksTwo));

            titleThree = new ToolbarItem();
            CurrentWeeksThree = CreateWeekList("CurrentWeeksThree", LoadCurrentWeeksThreeTemplate);
            Children.Add(CreateWeekPage(titleThree, CurrentWeeksThree));
        }

        private ListView CreateWeekList(string itemsPath, Func<object> loadTemplate)
        {
            ListView list = new ListView(ListViewCachingStrategy.RecycleElement);
            list.SetBinding(ListView.ItemsSourceProperty, itemsPath);
            // All four lists share this handler, so a tap on any week opens a detail page the same
            // way.
            list.ItemTapped += CurrentWeeks_ItemTapped;
            list.RowHeight = 100;
            list.WidthRequest = 100;
            list.VerticalOptions = LayoutOptions.FillAndExpand;
            list.HasUnevenRows = true;
            list.Margin = new Thickness(0);
            list.BackgroundColor = Color.FromHex("#004C88");
            // Rows are not highlighted when selected, but ItemTapped still fires.
            list.SelectionMode = ListViewSelectionMode.None;
            // The template calls loadTemplate to build each cell, and RecycleElement reuses those
            // cells as the list scrolls.
            list.ItemTemplate = new DataTemplate(loadTemplate);
            return list;
        }

        private static ContentPage CreateWeekPage(ToolbarItem titleItem, ListView list)
        {
            ContentPage page = new ContentPage();
            // The week title is shown as a toolbar item rather than as a page title.
            page.ToolbarItems.Add(titleItem);
            StackLayout layout = new StackLayout { Margin = new Thickness(0) };
            layout.Children.Add(list);
            page.Content = layout;
            return page;
        }
    }
}
