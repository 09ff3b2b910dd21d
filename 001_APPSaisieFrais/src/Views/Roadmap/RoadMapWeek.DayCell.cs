/*
 * Builds, in code, the view shown for one day of a week roadmap and returns it wrapped in a
 * ViewCell. Each label reads its text from a property of the bound item by binding path (day,
 * sigleWorkers, idServices, nameShop, nameCustomers, nameEnumServiceType, global), so the method
 * holds no data itself. The tree stacks a blue header of three horizontal rows above a grey-blue
 * grid that shows the global text, and each call produces a new, independent tree.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Roadmap
{
	public partial class RoadMapWeek : CarouselPage
	{
        private sealed partial class DayCell
        {
            /// <summary>
            /// Every call creates fresh controls and keeps nothing in fields, so no two returned
            /// cells share a view; the result is typed as object but is always a ViewCell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var dayLabel = new Label
                {
                    FontSize = 17,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                // The binding has no Source, so it resolves against the cell's BindingContext; the
                // path string is not checked at compile time, so renaming the item's property
                // leaves this label blank without an error.
                dayLabel.SetBinding(Label.TextProperty, new Binding() { Path = "day", });

                // EndAndExpand makes this label take the row's remaining width and sit at its
                // right end, across from the day label on the left.
                var workersLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    TextColor = Color.White
                };
                workersLabel.SetBinding(Label.TextProperty, new Binding() { Path = "sigleWorkers", });

                // new Color(0, 0, 0, 1) is opaque black, so this first row hides the blue header
                // background behind it.
                var dayLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = new Color(0, 0, 0, 1)
                };
                dayLayout.Children.Add(dayLabel);
                dayLayout.Children.Add(workersLabel);

                // StartAndExpand gives the service label the spare width of its row, pushing the
                // shop and customer labels to the right; MinimumWidthRequest only matters when the
                // row has to shrink its children.
                var serviceLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    MinimumWidthRequest = 200
                };
                serviceLabel.SetBinding(Label.TextProperty, new Binding() { Path = "idServices", });

                var shopLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                shopLabel.SetBinding(Label.TextProperty, new Binding() { Path = "nameShop", });

                var customerLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White
                };
                customerLabel.SetBinding(Label.TextProperty, new Binding() { Path = "nameCustomers", });

                // The 2-unit left and right margins keep the service texts from touching the
                // header edges; the service type row below uses the same inset.
                var serviceLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(2, 0, 2, 0)
                };
                serviceLayout.Children.Add(serviceLabel);
                serviceLayout.Children.Add(shopLabel);
                serviceLayout.Children.Add(customerLabel);

                var serviceTypeLabel = new Label
                {
                    FontSize = 15,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White
                };
                serviceTypeLabel.SetBinding(Label.TextProperty, new Binding() { Path = "nameEnumServiceType", });

                var serviceTypeLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(2, 0, 2, 0)
                };
                serviceTypeLayout.Children.Add(serviceTypeLabel);

                // Children are added in display order, so the header shows the day row first, then
                // the service row, then the service type row.
                var headerLayout = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(0, 97, 191)
                };
                headerLayout.Children.Add(dayLayout);
                headerLayout.Children.Add(serviceLayout);
                headerLayout.Children.Add(serviceTypeLayout);

                // Text is black here, not white like the header labels, so it stands out on the
                // light grid background.
                var globalLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = new Color(0, 0, 0, 1)
                };
                globalLabel.SetBinding(Label.TextProperty, new Binding() { Path = "global" });

                var globalLayout = new StackLayout
                {
                    Margin = new Thickness(10, 0, 10, 0)
                };
                globalLayout.Children.Add(globalLabel);
                // With a span of 3 the block covers all three columns (60 units plus two star
                // columns), so the text is centred across the full grid width instead of inside
                // the narrow first column.
                Grid.SetColumnSpan(globalLayout, 3);
                Grid.SetRow(globalLayout, 0);

                // Seven auto-height rows are declared, yet only row 0 receives a child in this
                // method.
                var detailGrid = new Grid
                {
                    BackgroundColor = Color.FromRgb(181, 191, 215),
                    ColumnSpacing = 0,
                    Margin = new Thickness(0),
                    Padding = new Thickness(2, 5, 2, 5),
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(60) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // Children.Add without a row or column argument keeps the Row and ColumnSpan
                // attached properties set above.
                detailGrid.Children.Add(globalLayout);

                var rootLayout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0)
                };
                // Order matters: the header comes first, so it sits above the detail grid.
                rootLayout.Children.Add(headerLayout);
                rootLayout.Children.Add(detailGrid);

                // Putting the root stack into a ViewCell is what lets this tree serve as a cell in
                // a cell-based template.
                return new ViewCell { View = rootLayout };
            }
        }
	}
}
