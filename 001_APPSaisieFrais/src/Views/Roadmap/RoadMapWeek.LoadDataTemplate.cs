/*
 * Builds the per-item layout for the roadmap week page, returned as a DataTemplate whose factory
 * creates a ViewCell for each bound item. Each time the factory runs, it creates a new set of
 * labels and layouts. Each label is bound by property name to the item's BindingContext. The cell
 * shows a blue block (a black day/workers bar, a row with service id, shop and customer, and a
 * service-type row) above a grey grid holding one summary label. Cells share no state.
 */
using Xamarin.Forms;

namespace APPSaisieFrais.Views.Roadmap
{
    public partial class RoadMapWeek : CarouselPage
    {

        #region  DataTemplate


        /// <summary>
        /// Each call returns a new template. Nothing is built or bound until a control that uses
        /// this template realises a cell and sets its BindingContext to an item.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {

            // The controls are created inside the lambda so that every cell gets its own
            // instances. A view can have only one parent, so views built once outside the lambda
            // and reused could not appear in several cells.
            return new DataTemplate(() =>
            {
                var lblDay = new Label { HorizontalOptions = LayoutOptions.Start, FontSize = 17, VerticalTextAlignment = TextAlignment.Start, HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, TextColor = Color.White, FontAttributes = FontAttributes.Bold };
                // Binding paths are plain strings looked up on the item at runtime. A misspelled
                // or missing property leaves the label empty instead of causing a compile error.
                lblDay.SetBinding(Label.TextProperty, "day");
                // EndAndExpand makes this label take the space left over in the horizontal header
                // bar. That pushes the workers text to the right edge, opposite the day.
                var lblSigleWorkers = new Label { HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = 15, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.EndAndExpand, TextColor = Color.White };
                lblSigleWorkers.SetBinding(Label.TextProperty, "sigleWorkers");
                // MinimumWidthRequest asks that the service id keep 200 units of width when the
                // row is short of space. The shop and customer labels must share whatever width
                // remains.
                var lblIdServices = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.White,MinimumWidthRequest = 200,
                    FontSize = 15,FontAttributes = FontAttributes.Bold
                };
                lblIdServices.SetBinding(Label.TextProperty, "idServices");
                var lblSignShop = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 15,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                lblSignShop.StyleId = "lblSignShop";
                lblSignShop.SetBinding(Label.TextProperty, "nameShop");
                var lblNameCustomers = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.White,
                    FontSize = 15
                };
                lblNameCustomers.SetBinding(Label.TextProperty, "nameCustomers");
                var lblServiceType = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.White,HorizontalTextAlignment = TextAlignment.Center,VerticalTextAlignment = TextAlignment.Start,
                    FontSize = 15
                };
                lblServiceType.SetBinding(Label.TextProperty, "nameEnumServiceType");
                // This label alone uses opaque black text, given as RGBA 0,0,0,1, because it sits
                // on the light grey grid instead of a dark background.
                var lblGlobal = new Label { HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, TextColor = new Color(0, 0, 0, 1) };
                lblGlobal.SetBinding(Label.TextProperty, "global");

                // The header bar is black and runs across the full width at the top of the blue
                // block.
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.Black,
                    Children =
				    {
					    lblDay,
					    lblSigleWorkers
				    }
                };
                // The two inner rows have no background of their own, so the blue of this block
                // shows through them. Their left margin of 10 and right margin of 5 indent them
                // from the header bar.
                var stackLayout1 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(0, 0, 0, 0),
                    BackgroundColor = Color.FromHex("#0061bf"),
                    Children =
                    {
                        stackLayout,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Margin = new Thickness(10, 0, 5, 0),
                            Children =
                            {
                                lblIdServices,
                                lblSignShop,
                                lblNameCustomers
                            }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Margin = new Thickness(10,0,5,0),
                            Children =
                            {
                                lblServiceType
                            }
                        }
                    }
                };

                var stackGlobal = new StackLayout
                {
                    Margin = new Thickness(10, 0, 10, 0),
                    Children =
                    {
                        lblGlobal
                    }
                };
                // Row and column-span are attached properties, so they are set on the child before
                // the grid that reads them exists. A span of 3 stretches the summary across all
                // three columns.
                Grid.SetRow(stackGlobal, 0);
                Grid.SetColumnSpan(stackGlobal, 3);

                // Only row 0 receives a child, and the other Auto rows have no content to size. On
                // a 360-wide cell, the side padding of 2 and 2 leaves 356. Column 0 takes a fixed
                // 60, and the two star columns split the remaining 296 into 148 each, all covered
                // by the spanned label.
                var grid = new Grid()
                {
                    BackgroundColor = Color.FromHex("#b5bfd7"),
                    ColumnSpacing = 0,
                    Margin = new Thickness(0, 0, 0, 0),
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
                    },
                    Children =
			        {
                        stackGlobal
			        }
                } ;


                    // The returned ViewCell stacks the blue block on top of the grey grid. This is
                    // the object the list shows for each item.
                    return new ViewCell
                    {
                        View = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Margin = new Thickness(0, 0, 0, 0),
                            Children =
                        {
                            stackLayout1,grid
                        }
                        }
                    };
	            });
            
        } // End LOADdatatemplate

	#endregion

    }

}
