/*
 * Defines the cell template for the roadmap week page, where each cell shows one day's entry. Each
 * cell has a blue header with three rows: a black strip holding the day name and the workers text,
 * a row with the service, shop and customer names, and a row with the service type. Below the
 * header sits a grey grid that shows the global text. Every label takes its text through a string
 * binding path that is resolved against the cell's binding context, so the bound object must
 * expose properties with exactly these names.
 */
using Xamarin.Forms;

namespace APPSaisieFrais.Views.Roadmap
{
    public partial class RoadMapWeek : CarouselPage
    {
        /// <summary>
        /// Each call returns a new DataTemplate. Its lambda runs every time a cell is created, so
        /// each cell gets its own view tree and no view is shared between cells.
        /// </summary>
        private static DataTemplate CreateDayTemplate()
        {
            return new DataTemplate(() =>
            {
                var dayLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 17,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                // The path "day" is only resolved at runtime against the binding context, so a
                // misspelled path is not caught by the compiler.
                dayLabel.SetBinding(Label.TextProperty, "day");

                // EndAndExpand makes this label take the leftover width of the horizontal strip
                // and sit at its right edge, across from the day label on the left.
                var workersLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.White
                };
                workersLabel.SetBinding(Label.TextProperty, "sigleWorkers");

                var dayHeader = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Black
                };
                // Children of a horizontal StackLayout are laid out left to right in the order
                // they are added, so the day name comes before the workers text.
                dayHeader.Children.Add(dayLabel);
                dayHeader.Children.Add(workersLabel);

                var serviceLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.White,
                    FontSize = 15,
                    MinimumWidthRequest = 200,
                    FontAttributes = FontAttributes.Bold
                };
                serviceLabel.SetBinding(Label.TextProperty, "idServices");

                var lblSignShop = new Label
                {
                    StyleId = "lblSignShop",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 15,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                lblSignShop.SetBinding(Label.TextProperty, "nameShop");

                // Being the last child with EndAndExpand, the customer name fills the space left
                // by the service and shop labels and aligns to the right.
                var customerLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White
                };
                customerLabel.SetBinding(Label.TextProperty, "nameCustomers");

                // The margin of 10 on the left and 5 on the right indents this row compared with
                // the black day strip, which has no margin.
                var serviceRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 5, 0)
                };
                serviceRow.Children.Add(serviceLabel);
                serviceRow.Children.Add(lblSignShop);
                serviceRow.Children.Add(customerLabel);

                var serviceTypeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 15,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White
                };
                serviceTypeLabel.SetBinding(Label.TextProperty, "nameEnumServiceType");

                var serviceTypeRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 5, 0)
                };
                serviceTypeRow.Children.Add(serviceTypeLabel);

                // This StackLayout is vertical by default, so the day strip, service row and
                // service type row stack from top to bottom in the order they are added.
                var header = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#0061BF")
                };
                header.Children.Add(dayHeader);
                header.Children.Add(serviceRow);
                header.Children.Add(serviceTypeRow);

                var globalLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
                globalLabel.SetBinding(Label.TextProperty, "global");

                var globalLayout = new StackLayout
                {
                    Margin = new Thickness(10, 0, 10, 0)
                };
                // A span of 3 covers every column defined below, so the global text uses the full
                // grid width instead of only the fixed 60-wide first column.
                Grid.SetColumnSpan(globalLayout, 3);
                Grid.SetRow(globalLayout, 0);
                globalLayout.Children.Add(globalLabel);

                // Only globalLayout is added to this grid, and it sits in row 0. The first column
                // is fixed at 60 and the two star columns share the rest equally. For example, a
                // 360-wide cell minus 2 + 2 padding leaves 356; taking away 60 gives 296, so each
                // star column is 148 wide.
                var grid = new Grid
                {
                    BackgroundColor = Color.FromHex("#B5BFD7"),
                    ColumnSpacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(2, 5, 2, 5),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(60) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                grid.Children.Add(globalLayout);

                var content = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0)
                };
                content.Children.Add(header);
                // The header is added first so it appears above the grid.
                content.Children.Add(grid);

                // The ViewCell is what the template yields for each item. A new one is built on
                // every invocation of the factory.
                return new ViewCell { View = content };
            });
        }
    }
}
