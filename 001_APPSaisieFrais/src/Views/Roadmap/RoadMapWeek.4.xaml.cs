using System;
using System.Collections.Generic;
using System.Linq;

using LIBSaisieFrais.PublicClass;

using LIBSaisieFrais.Sqlite;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.Extensions.DependencyInjection;
using APPSaisieFrais.Services;
using APPSaisieFrais.Iface;
using LIBSaisieFrais.Bdd;
using Xamarin.Essentials;

namespace APPSaisieFrais.Views.Roadmap
{
    public partial class RoadMapWeek : CarouselPage
    {
        #region Constantes



        #endregion



        #region Variables

        private string wsDate;
        private string weDate;
        private int intIdWeekNumber;

        private USpecificdate objSpecificDate = new USpecificdate();

                    private List<string> lstStrDaysInWeek = new List<string>();
                    private Dictionary<DateTime, List<CloudServiceDetail>> mapServicesDetailsByDate = new Dictionary<DateTime, List<CloudServiceDetail>>();

		private int nbGrid;

		private List<object> lstGridDayContent = new List<object>();

		private BBddInterface objBBdd = new BBddInterface();

        private int _iIdRM;

        private bool blDownloadOk;


        #endregion





        public RoadMapWeek(int iIdRm)
        {
            // Starts false on every new page.
            blDownloadOk = false;
            InitializeComponent();

            this._iIdRM = iIdRm;
            CheckRightAndShowServices(iIdRm);
        }

        /// <summary>
        /// Async void, so the constructor returns before the awaited load finishes and the day
        /// pages are added only later. Callers cannot await or catch failures from here.
        /// </summary>
        private async void CheckRightAndShowServices(int iIdRm)
        {
            ILuserRights luserRights = Startup.GetService<ILuserRights>();
            // Without the appointment-reading right nothing is loaded, and the carousel keeps no
            // day pages.
            if (luserRights.HasRight(ILuserRights.AppointmentReading))
            {
                IServicesDetails servicesDetails = Startup.GetService<IServicesDetails>();
                mapServicesDetailsByDate = await servicesDetails.GetWeekServicesDetailsByDate(iIdRm);
                InitVal();

		}
        }

        #region InitVal
        void InitVal()
		{

			wsDate = string.Empty;

                    // One carousel page per date key, added in the dictionary's enumeration order.
                    foreach (DateTime dtiDate in mapServicesDetailsByDate.Keys)
                    {
                        wsDate = dtiDate.ToString("yyyy-MM-dd");
                        string weDate = dtiDate.AddDays(2).ToString("yyyy-MM-dd");

                        string day = dtiDate.ToString("dddd", System.Globalization.CultureInfo.CurrentCulture); 
                        
                        // Reset per day so sigleWorkers reflects only that day's valid entries.
                        nbGrid = 0;
                        
                        List<CloudServiceDetail> lstDetailForDay = mapServicesDetailsByDate[dtiDate];
                        lstDetailForDay.ForEach(sd =>
                        {
                            // Entries missing a start or end are logged and dropped. They are not
                            // counted in nbGrid and get no row.
                            if (sd.start == null || sd.end == null)
                            {
                                Logger.d("[RoadMapWeek] sd start/end is null");
                                return;
                            }
                            nbGrid++;
                            // LocalDateTime converts the offset time to the device time zone, so
                            // the HH:mm labels show local hours.
                            DateTime start = sd.start.Value.LocalDateTime;
                            DateTime end = sd.end.Value.LocalDateTime;
                            var objberofday = new ObjRoadMapDayContent
                            {
                                idAppointment = sd.id,
                                day = day,
                                hourStartTimeFrame = start.ToString("HH:mm"),
                                hourEndTimeFrame = end.ToString("HH:mm"),
                                dayDateForSpecificDate = dtiDate.ToString("yyyy-MM-dd"),
                                lstDayServices = new List<ObjServicesDetails> { new ObjServicesDetails { 
                                    service_adress = sd.address,
                                    service_slot = sd.slot,
                                    nameEnumServiceType = sd.servicetype?.name,
                                    nameCustomers = sd.customer?.name,
                                    nameShop = sd.shop?.name,
                                    customers_comment = sd.customer_comment,
                                    sales_event_comments = sd.sales_event_comments,
                                }},
                                strDate = start.ToString("yyyy-MM-dd"),
                            };
                            lstGridDayContent.Add(objberofday);
                        });
                        // Runs after the day's rows are collected and before the list is cleared.
                        objBBdd.InsertForSpecificDateTableWithTransaction(objBBdd.GetConnection, objSpecificDate.GetObjSpecificDate, new List<object>() { objSpecificDate.GetObjSpecificDate });
                        // lstGridDayContent is shared across days, so it is emptied before the
                        // next date is processed.
                        lstGridDayContent.Clear();
                        ObjRoadMapWeek objRoadMapWeek = new ObjRoadMapWeek();
                        objRoadMapWeek.day = day;
                        objRoadMapWeek.date = dtiDate.ToString("yyyy-MM-dd");
                        // Count of entries kept for this day, shown as text on the page header.
                        objRoadMapWeek.sigleWorkers = nbGrid.ToString();
                        objRoadMapWeek.roadMapDayContent = WeeklyRoadMapDayContent(wsDate);
                        Children.Add(new RoadMapDay(objRoadMapWeek));

                    }
  
        } // END OF INIT

        #endregion


        #region  DataTemplate


        /// <summary>
        /// Builds list cells in code. The binding paths are plain strings, so renaming a property
        /// on the bound item silently leaves its label empty.
        /// </summary>
        public DataTemplate LoadDataTemplate()
        {

            return new DataTemplate(() =>
            {
                var lblDay = new Label { HorizontalOptions = LayoutOptions.Start, FontSize = 17, VerticalTextAlignment = TextAlignment.Start, HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, TextColor = Color.White, FontAttributes = FontAttributes.Bold };
                lblDay.SetBinding(Label.TextProperty, "day");
                var lblSigleWorkers = new Label { HorizontalOptions = LayoutOptions.EndAndExpand, FontSize = 15, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.EndAndExpand, TextColor = Color.White };
                lblSigleWorkers.SetBinding(Label.TextProperty, "sigleWorkers");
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
                // StyleId gives this label a fixed identifier for lookup, independent of the
                // variable name.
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
                var lblGlobal = new Label { HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, TextColor = new Color(0, 0, 0, 1) };
                lblGlobal.SetBinding(Label.TextProperty, "global");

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
                // The summary label sits in the first row across all three columns, so the 60-unit
                // column does not narrow it.
                Grid.SetRow(stackGlobal, 0);
                Grid.SetColumnSpan(stackGlobal, 3);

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


	#region Start of Weekly Road Map
	
        private List<List<ObjRoadMapDayContent>> WeeklyRoadMapDayContent(string strDate)
        {

        List<List<ObjRoadMapDayContent>> roadMapDayContent = new List<List<ObjRoadMapDayContent>>();
        string wsTimeStart;
        string weTimeStart;

        // String ordering of "HH:mm" matches chronological order because both parts are
        // zero-padded.
        var wsFiltered = lstGridDayContent.Select(w => (ObjRoadMapDayContent)w)
            .Where(w => w.dayDate == strDate)
            .OrderBy(w => w.hourStartTimeFrame);

        foreach (ObjRoadMapDayContent wtmp in wsFiltered)
        {
            wsTimeStart = wtmp.hourStartTimeFrame;


            // The group always holds wtmp itself, so its count is at least 1. That keeps the index
            // 0 read and the Insert at index 1 below in range.
            List<ObjRoadMapDayContent> wsTmpLstDayContent = wsFiltered
			  .Where(w => w.hourStartTimeFrame == wsTimeStart)
			  .ToList();


            // Pads each start-time group to 7 rows. A group that already has 7 or more entries is
            // left as is.
            if (wsTmpLstDayContent.Count < 7)
            {
                var weTmpdate = wsTmpLstDayContent[0].dayDate;

		    IEnumerable<ObjRoadMapDayContent> weFiltered = lstGridDayContent.Select(w => (ObjRoadMapDayContent)w)
				  .Where(w => w.dayDate == weTmpdate);

		    // Number of filler rows needed, e.g. 3 real entries give 4 fillers.
		    int wiCount = 7 - wsTmpLstDayContent.Count;
                // Country-specific adjustment read once per group and scaled by 30 minutes in the
                // filler start time.
                int wiAdjustDeltaHours = DateUtilities.GetAdjustDeltaHoursByDateByCountry(wtmp.dayDate);
                // Only the time of day is used. Parsing "HH:mm" with the invariant culture pins
                // the format regardless of device locale.
                DateTime wsTimeStartDt = DateTime.Parse(wsTimeStart, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                for (int i = wiCount; i > 0; i--)
                {
                    // Walks from the farthest half-hour slot back toward the start. For example,
                    // 09:00 with wiCount 4 checks 11:00, 10:30, 10:00 and 09:30. Slots past
                    // midnight wrap, so 23:30 plus 60 minutes becomes 00:30.
                    weTimeStart = wsTimeStartDt.AddMinutes(30 * i).ToString("HH:mm");
                    List<ObjRoadMapDayContent> weTmpLstDayContent = weFiltered
                          .Where(w => w.hourStartTimeFrame == weTimeStart)
                          .ToList();
                    // A filler is added only when no entry of that day starts in the probed slot.
                    if (weTmpLstDayContent.Count == 0)
                    {

                        // Inserted at index 1 so the real entry stays at the head until the sort
                        // below reorders the list by dayDetailDateStartTime.
                        wsTmpLstDayContent.Insert(1,
                        new ObjRoadMapDayContent
                        {
                            dayDate = wtmp.dayDate,
                            dayDetailDateStartTime = DateUtilities.GetNewDate(
                                                        DateUtilities.GetDateFromShortStrDate(wtmp.dayDate),
                                                        "HH:mm",
                                                        new[] { 30 * wiAdjustDeltaHours })
                        });
                    }
                }

            }

                // Sorting by dayDetailDateStartTime places fillers among the real entries by time.
                roadMapDayContent.Add(wsTmpLstDayContent.OrderBy(w => w.dayDetailDateStartTime).ToList());
            }

            return roadMapDayContent;
        }


	#endregion




    }

}
