/*
 * Shows a week as a carousel of pages, each built on demand from a data template. Each page holds
 * a blue card with a day/worker header, a service/shop/customer row and a service-type row, and
 * below it a light grid with one centred "global" text. Every label takes its text from a binding
 * path, so whatever items feed the carousel need properties with exactly these case-sensitive
 * names, or the label stays empty. The constructor loads the markup, then sets the template, and
 * last hands the page itself to a new view model set as its binding context.
 */
using APPSaisieFrais.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace APPSaisieFrais.Views.Roadmap
{
    public partial class RoadMapWeek : CarouselPage
    {
        public RoadMapWeek(DateTime date)
        {
            // Loading the partial class's markup first means the template and binding context
            // assigned below take effect over anything the markup sets for them.
            InitializeComponent();

            // The factory runs once for every page the carousel creates, and the labels are
            // declared inside it, so each page gets its own views; one view cannot sit in two
            // pages' layouts at once.
            this.ItemTemplate = new DataTemplate(() =>
            {
                var dayLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.Start,
                    FontSize= 17d,
                    VerticalTextAlignment=TextAlignment.Start,
                    HorizontalTextAlignment=TextAlignment.Start,
                    VerticalOptions=LayoutOptions.Start,
                    TextColor=Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                // The path is resolved against the generated page's binding context, which the
                // carousel sets to that page's item; the nested layouts and labels inherit it.
                dayLabel.SetBinding(Label.TextProperty, "day");

                // EndAndExpand makes this label take the row's spare width and push its text to
                // the right edge, opposite the day name on the left.
                var sigleWorkersLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.EndAndExpand,
                    FontSize=15d,
                    VerticalTextAlignment=TextAlignment.End,
                    HorizontalTextAlignment=TextAlignment.End,
                    VerticalOptions=LayoutOptions.EndAndExpand,
                    TextColor=Color.White
                };
                sigleWorkersLabel.SetBinding(Label.TextProperty, "sigleWorkers");

                // StartAndExpand lets this label claim the spare width of its row, and the minimum
                // width of 200 is the smallest size the layout may shrink it to when the row is
                // crowded, so shop and customer names stay to its right.
                var idServicesLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.StartAndExpand,
                    FontSize=15d,
                    VerticalOptions=LayoutOptions.StartAndExpand,
                    TextColor=Color.White,
                    FontAttributes = FontAttributes.Bold,
                    MinimumWidthRequest= 200
                };
                idServicesLabel.SetBinding(Label.TextProperty, "idServices");

                var nameShopLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.Start,
                    FontSize=15d,
                    VerticalOptions=LayoutOptions.Start,
                    TextColor=Color.White,
                    FontAttributes = FontAttributes.Bold
                };
                nameShopLabel.SetBinding(Label.TextProperty, "nameShop");

                var nameCustomersLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.End,
                    FontSize=15d,
                    VerticalTextAlignment=TextAlignment.Start,
                    HorizontalTextAlignment=TextAlignment.Center,
                    VerticalOptions=LayoutOptions.Center,
                    TextColor=Color.White
                };
                nameCustomersLabel.SetBinding(Label.TextProperty, "nameCustomers");

                var nameEnumServiceTypeLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.Start,
                    FontSize=15d,
                    VerticalTextAlignment=TextAlignment.Start,
                    HorizontalTextAlignment=TextAlignment.Center,
                    VerticalOptions=LayoutOptions.Center,
                    TextColor=Color.White
                };
                nameEnumServiceTypeLabel.SetBinding(Label.TextProperty, "nameEnumServiceType");

                // Unlike the other labels, this text is black because it sits on the light grid
                // background rather than on the dark card.
                var globalLabel = new Label
                {
                    HorizontalOptions=LayoutOptions.Center,
                    VerticalTextAlignment=TextAlignment.Center,
                    HorizontalTextAlignment=TextAlignment.Center,
                    VerticalOptions=LayoutOptions.Center,
                    TextColor=Color.Black
                };
                globalLabel.SetBinding(Label.TextProperty, "global");

                var globalLayout = new StackLayout
                {
                    Margin = new Thickness(10d,0d),
                    Children =
                    {
                        globalLabel
                    }
                };
                // The grid's column string "60, *, *" gives one fixed 60-unit column and two that
                // split the rest evenly, so spanning all 3 lets the centred text use the full
                // width. Row 0 is the first of the seven auto rows, which are parsed with the same
                // type converters XAML uses, and the other six hold no views.
                Grid.SetColumnSpan(globalLayout, 3);
                Grid.SetRow(globalLayout, 0);

                // A carousel's template makes its pages, so the day card is a page's content.
                return new ContentPage
                {
                    Content = new StackLayout
                    {
                        Margin = new Thickness(0d),
                        Children =
                        {
                            new StackLayout
                            {
                                // The blue card wraps the three rows, so its colour shows behind
                                // the two lower rows and frames the black header.
                                BackgroundColor = Color.FromHex("#0061bf"),
                                Children =
                                {
                                     new StackLayout
                                     {
                                         // Horizontal orientation puts the day and worker labels
                                         // side by side, and the black background marks this
                                         // header strip off from the blue rows below it.
                                         Orientation= StackOrientation.Horizontal,
                                         Margin= new Thickness(0d),
                                         BackgroundColor=Color.Black,
                                         Children =
                                         {
                                            dayLabel,
                                            sigleWorkersLabel
                                         }
                                     },
                                     new StackLayout
                                     {
                                         Orientation= StackOrientation.Horizontal,
                                         Margin= new Thickness(2d,0d),
                                         Children =
                                         {
                                             idServicesLabel,
                                             nameShopLabel,
                                             nameCustomersLabel
                                         }
                                     },
                                     new StackLayout
                                     {
                                         Orientation= StackOrientation.Horizontal,
                                         Margin= new Thickness(2d,0d),
                                         Children =
                                         {
                                             nameEnumServiceTypeLabel
                                         }
                                     }
                                }
                            },
                            new Grid
                            {
                                BackgroundColor = Color.FromHex("#b5bfd7"),
                                ColumnSpacing = 0d,
                                Margin = new Thickness(0),
                                Padding = new Thickness(2d, 5d),
                                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto, auto, auto, auto, auto, auto"),
                                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("60, *, *"),
                                Children =
                                {
                                    globalLayout
                                }
                            }
                        }
                    }
                };
            });
            // Set after the template, so the carousel already knows how to build pages by the time
            // the view model starts. Passing this gives the view model a reference to the page it
            // drives, while each generated page binds to its own item rather than to the view
            // model.
            this.BindingContext = new RoadMapWeekViewModel(this);
        }
    }
}
