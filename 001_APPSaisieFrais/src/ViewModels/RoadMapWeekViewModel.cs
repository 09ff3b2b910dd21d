/*
 * Loads the signed-in worker's road-map entries for the week containing today and for the three
 * weeks after it into four collections, with one command per week. Each command empties its
 * collection and computes a week number and that week's Monday for today plus 0, 7, 14 or 21 days.
 * It then fetches the entries from the roadmap endpoint, builds display strings on each entry and
 * puts the result into the collection. All four share the inherited IsBusy flag, and each needs
 * the worker id to be stored in Application.Current.Properties under "idWorker" before it runs.
 */
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Models;
using APPSaisieFrais.Views.Roadmap;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Xamarin.Forms;
using System.Xml.Serialization;
using System.Net.Http;
using Newtonsoft.Json;
using Abbyy.CloudSdk.V2.Client;
using Abbyy.CloudSdk.V2.Client.Models;
using Abbyy.CloudSdk.V2.Client.Models.Enums;
using Abbyy.CloudSdk.V2.Client.Models.RequestParams;
using Microsoft.Extensions.DependencyInjection;

namespace APPSaisieFrais.ViewModels
{
    public class RoadMapWeekViewModel : BaseViewModel
    {
        /// <summary>
        /// These hold the week numbers for today and for 7, 14 and 21 days ahead. Only the
        /// current-week load assigns them, all four at once; the other loads compute their own
        /// local copies.
        /// </summary>
        public int numWeek { get; set; }
        public int numWeekOne { get; set; }
        public int numWeekTwo { get; set; }
        public int numWeekThree { get; set; }
        /// <summary>
        /// Each collection is created once in the constructor and is only cleared and refilled
        /// afterwards, each by its matching load method.
        /// </summary>
        public ObservableRangeCollection<CurrentWeek> CurrentWeeks { get; set; }
        public ObservableRangeCollection<CurrentWeek> CurrentWeeksOne { get; set; }
        public ObservableRangeCollection<CurrentWeek> CurrentWeeksTwo { get; set; }
        public ObservableRangeCollection<CurrentWeek> CurrentWeeksThree { get; set; }
        public Command LoadCurrentWeeksCommand { get; set; }
        public Command LoadCurrentWeeksOneCommand { get; set; }
        public Command LoadCurrentWeeksTwoCommand { get; set; }
        public Command LoadCurrentWeeksThreeCommand { get; set; }
        private bool _HebergementVisible = false;
        /// <summary>
        /// Full weekday name of today in the current culture; only the current-week load sets it.
        /// </summary>
        public string dayNow { get; set; }
        public RoadMapWeek rmw;

        /// <summary>
        /// No command runs here, so each list stays empty until its command is executed.
        /// </summary>
        public RoadMapWeekViewModel(RoadMapWeek rmw)
        {
            CurrentWeeks = new ObservableRangeCollection<CurrentWeek>();
            // The lambda awaits the load method, which catches exceptions from its try block and
            // shows them in a dialog.
            LoadCurrentWeeksCommand = new Command(async () => await ExecuteLoadCurrentWeeksCommand());

            this.rmw = rmw;

            CurrentWeeksOne = new ObservableRangeCollection<CurrentWeek>();
            LoadCurrentWeeksOneCommand = new Command(async () => await ExecuteLoadCurrentWeeksOneCommand());

            CurrentWeeksTwo = new ObservableRangeCollection<CurrentWeek>();
            LoadCurrentWeeksTwoCommand = new Command(async () => await ExecuteLoadCurrentWeeksTwoCommand());

            CurrentWeeksThree = new ObservableRangeCollection<CurrentWeek>();
            LoadCurrentWeeksThreeCommand = new Command(async () => await ExecuteLoadCurrentWeeksThreeCommand());

        }

        /// <summary>
        /// Loads the week containing today; unlike the other three loads, it also refreshes all
        /// four week-number properties and dayNow.
        /// </summary>
        async Task ExecuteLoadCurrentWeeksCommand()
        {
            IsBusy = true;//Pour utilisé le cercle de chargement

            try
            {
                
                // Because the list is cleared before the request, it is empty while loading and
                // stays empty if the request fails.
                CurrentWeeks.Clear();//On vide la liste pour la remplire avec les RM actuels

                // FirstFullWeek with Monday makes week 1 start on the first Monday on or after 1
                // January, and earlier days count in the previous year's last week. For example,
                // if 1 January is a Wednesday, 1 to 5 January return 52 or 53.
                numWeek = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de semaine actuel
                numWeekOne = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(7), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de la semaine suivante
                numWeekTwo = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(14), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de semaine dans deux semaines
                numWeekThree = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(21), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de semaine dans trois semaines
                dayNow = DateTime.Now.ToString("dddd");

                // The unboxing cast throws if the key is absent or if the stored value is not a
                // long (a boxed int included), and either error is shown by the catch below.
                long id = (long)Application.Current.Properties["idWorker"];

                //Calcul du lundi de la semaine
                DateTime rightNow = DateTime.Today;
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so offset = 1 - day. A Wednesday
                // gives -2, which lands on the Monday two days earlier, and a Monday gives 0.
                int offset = (int)DayOfWeek.Monday - (int)rightNow.DayOfWeek;
                // A Sunday gives +1, which would be the next day; subtracting 7 makes it -6, so a
                // Sunday counts as the last day of the week that began the previous Monday.
                if (offset > 0) offset -= 7;
                DateTime monday = rightNow.AddDays(offset);

                // The Monday is sent as DateTime ticks of local midnight alongside the week
                // number; the code after this await resumes on the UI thread, which the bound list
                // needs.
                List<CurrentWeek> currentweeks = await WebDataServices.Instance.GetAsync<List<CurrentWeek>>("/roadmap/currentweek?id=" + id.ToString() + "&date="+ monday.Ticks + "&numWeek="+numWeek);//On récupere les rm de l'utilisateur actuel

                // If the response yields a null list, this loop throws and the catch shows the
                // alert; an empty list just leaves the view empty.
                foreach (var i in currentweeks)
                { 
                
                    // An entry with none of the four texts gets only the empty-information text.
                    // Otherwise global is built by appending each present section in a fixed
                    // order: outward, return, hosting, comment.
                    if (String.IsNullOrEmpty(i.outwardJourney)  && String.IsNullOrEmpty(i.backJourney) && String.IsNullOrEmpty(i.hosting) && String.IsNullOrEmpty(i.personalMessage) )
                    {
                        i.global = "\n" + Resources["ROADMAPWEEK_EMPTY_INFORMATION"];
                    }

                    // Sections are appended to whatever global already holds, and a null global
                    // concatenates as an empty string. For example, with only outwardJourney "A"
                    // and hosting "H", global becomes " \n" + ROADMAPWEEK_ALLER + "\nA\n" + "\r\n"
                    // + ROADMAPWEEK_HEBERGEMENT + " \n H \n".
                    if (!String.IsNullOrEmpty(i.outwardJourney))
                    {
                        i.global += " \n" + Resources["ROADMAPWEEK_ALLER"] + "\n" + i.outwardJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.backJourney))
                    {
                        i.global += " \n " + Resources["ROADMAPWEEK_RETOUR"] + "\n" + i.backJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.hosting))
                    {
                        i.global += "\r\n" + Resources["ROADMAPWEEK_HEBERGEMENT"] + " \n " + i.hosting + " \n";
                    }

                    if (!String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global += "\n "+Resources["COSTPAGE_COMMENT"] +"\n" + i.personalMessage + "\n";
                    }

                    // datePlanned is nullable: each ?. yields null when no date is set, and
                    // concatenation turns null into an empty string, so a missing date leaves only
                    // the spaces. The day name, date and time follow the current culture.
                    i.day = "  " + i.datePlanned?.ToString("dddd") + " " + i.datePlanned?.ToShortDateString() + " " + i.datePlanned?.ToShortTimeString() ;

                    // Appending to a null sigleWorkers gives just the two spaces.
                    i.sigleWorkers += "  ";

                }

                CurrentWeeks.ReplaceRange(currentweeks);//On vide la liste pour la remplire avec les RM actuels
            }
            catch (Exception ex)
            {
                // Any failure in the try block ends here, whether from a missing worker id, the
                // request, or a null list. The message is shown and the collection stays empty.
                await UserDialogs.Instance.AlertAsync($"Impossible de charger les données : {ex.Message}", "Erreur");
            }
            finally
            {
                // Runs after the alert as well, so the busy flag is cleared on every path.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads next week with the same steps as the current-week load, with every date shifted by
        /// seven days.
        /// </summary>
        async Task ExecuteLoadCurrentWeeksOneCommand()
        {
            IsBusy = true;//Pour utilisé le cercle de chargement

            try
            {
                CurrentWeeksOne.Clear();

                // This local hides the numWeekOne property, which keeps the value the current-week
                // load last set.
                int numWeekOne = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(7), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de la semaine suivante

                long id = (long)Application.Current.Properties["idWorker"];

                //Calcul lundi prochain
                DateTime rightNow = DateTime.Today;
                // Shifting by seven days before finding the Monday gives next week's Monday. For
                // example, on a Sunday, today + 7 is the next Sunday, offset -6 brings it back six
                // days, and the Monday sent is tomorrow.
                rightNow = rightNow.AddDays(7);
                int offset = (int)DayOfWeek.Monday - (int)rightNow.DayOfWeek;
                if (offset > 0) offset -= 7;
                DateTime monday = rightNow.AddDays(offset);

                // Same endpoint as the current-week load; only the Monday ticks and the week
                // number sent differ.
                List<CurrentWeek> currentweeks = await WebDataServices.Instance.GetAsync<List<CurrentWeek>>("/roadmap/currentweek?id=" + id.ToString() + "&date=" + monday.Ticks + "&numWeek=" + numWeekOne);

                // This formatting is identical in all four loads, so keeping the four lists
                // consistent means changing it in each of them.
                foreach (var i in currentweeks)
                {

                    if (String.IsNullOrEmpty(i.outwardJourney) && String.IsNullOrEmpty(i.backJourney) && String.IsNullOrEmpty(i.hosting) && String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global = "\n" + Resources["ROADMAPWEEK_EMPTY_INFORMATION"];
                    }

                    if (!String.IsNullOrEmpty(i.outwardJourney))
                    {
                        i.global += " \n" + Resources["ROADMAPWEEK_ALLER"] + "\n" + i.outwardJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.backJourney))
                    {
                        i.global += " \n " + Resources["ROADMAPWEEK_RETOUR"] + "\n" + i.backJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.hosting))
                    {
                        i.global += "\r\n" + Resources["ROADMAPWEEK_HEBERGEMENT"] + " \n " + i.hosting + " \n";
                    }

                    if (!String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global += "\n " + Resources["COSTPAGE_COMMENT"] + "\n" + i.personalMessage + "\n";
                    }

                    i.day = "  " + i.datePlanned?.ToString("dddd") + " " + i.datePlanned?.ToShortDateString() + " " + i.datePlanned?.ToShortTimeString();

                    i.sigleWorkers += "  ";
                }

                CurrentWeeksOne.ReplaceRange(currentweeks);//On vide la liste pour la remplire avec les RM actuel


            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync($"Impossible de charger les données : {ex.Message}", "Erreur");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the week after next with the same steps and a fourteen-day shift.
        /// </summary>
        async Task ExecuteLoadCurrentWeeksTwoCommand()
        {
            IsBusy = true;//Pour utilisé le cercle de chargement

            try
            {
                CurrentWeeksTwo.Clear();

                // Another local copy; the numWeekTwo property is not written here.
                int numWeekTwo = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(14), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de semaine dans deux semaines

                long id = (long)Application.Current.Properties["idWorker"];

                //Calcul du lundi dans deux semaines
                DateTime rightNow = DateTime.Today;
                // For example, if today is a Wednesday, today + 14 is also a Wednesday, so the
                // offset is -2 and the Monday sent is twelve days ahead.
                rightNow = rightNow.AddDays(14);
                int offset = (int)DayOfWeek.Monday - (int)rightNow.DayOfWeek;
                if (offset > 0) offset -= 7;
                DateTime monday = rightNow.AddDays(offset);

                List<CurrentWeek> currentweeks = await WebDataServices.Instance.GetAsync<List<CurrentWeek>>("/roadmap/currentweek?id=" + id.ToString() + "&date=" + monday.Ticks + "&numWeek=" + numWeekTwo);

                foreach (var i in currentweeks)
                {

                    if (String.IsNullOrEmpty(i.outwardJourney) && String.IsNullOrEmpty(i.backJourney) && String.IsNullOrEmpty(i.hosting) && String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global = "\n" + Resources["ROADMAPWEEK_EMPTY_INFORMATION"];
                    }

                    if (!String.IsNullOrEmpty(i.outwardJourney))
                    {
                        i.global += " \n" + Resources["ROADMAPWEEK_ALLER"] + "\n" + i.outwardJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.backJourney))
                    {
                        i.global += " \n " + Resources["ROADMAPWEEK_RETOUR"] + "\n" + i.backJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.hosting))
                    {
                        i.global += "\r\n" + Resources["ROADMAPWEEK_HEBERGEMENT"] + " \n " + i.hosting + " \n";
                    }

                    if (!String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global += "\n " + Resources["COSTPAGE_COMMENT"] + "\n" + i.personalMessage + "\n";
                    }

                    i.day = "  " + i.datePlanned?.ToString("dddd") + " " + i.datePlanned?.ToShortDateString() + " " + i.datePlanned?.ToShortTimeString();

                    i.sigleWorkers += "  ";
                }

                CurrentWeeksTwo.ReplaceRange(currentweeks);//On vide la liste pour la remplire avec les RM actuel


            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync($"Impossible de charger les données : {ex.Message}", "Erreur");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same steps for twenty-one days ahead; the week number is a local copy and numWeekThree
        /// is not updated.
        /// </summary>
        async Task ExecuteLoadCurrentWeeksThreeCommand()
        {
            // IsBusy is shared with the other loads; if two loads overlap, the first one to finish
            // sets the flag back to false while the other is still running.
            IsBusy = true;//Pour utilisé le cercle de chargement

            try
            {
                CurrentWeeksThree.Clear();

                int numWeekThree = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now.AddDays(21), CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);//On recupere le numéro de semaine dans trois semaines

                long id = (long)Application.Current.Properties["idWorker"];

                //Calcul du lundi dans trois semaines
                DateTime rightNow = DateTime.Today;
                // On a Sunday, today + 21 is also a Sunday, so offset -6 makes the Monday sent
                // fifteen days ahead.
                rightNow = rightNow.AddDays(21);
                int offset = (int)DayOfWeek.Monday - (int)rightNow.DayOfWeek;
                if (offset > 0) offset -= 7;
                DateTime monday = rightNow.AddDays(offset);

                List<CurrentWeek> currentweeks = await WebDataServices.Instance.GetAsync<List<CurrentWeek>>("/roadmap/currentweek?id=" + id.ToString() + "&date=" + monday.Ticks + "&numWeek=" + numWeekThree);

                foreach (var i in currentweeks)
                {

                    if (String.IsNullOrEmpty(i.outwardJourney) && String.IsNullOrEmpty(i.backJourney) && String.IsNullOrEmpty(i.hosting) && String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global = "\n" + Resources["ROADMAPWEEK_EMPTY_INFORMATION"];
                    }

                    if (!String.IsNullOrEmpty(i.outwardJourney))
                    {
                        i.global += " \n" + Resources["ROADMAPWEEK_ALLER"] + "\n" + i.outwardJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.backJourney))
                    {
                        i.global += " \n " + Resources["ROADMAPWEEK_RETOUR"] + "\n" + i.backJourney + "\n";
                    }

                    if (!String.IsNullOrEmpty(i.hosting))
                    {
                        i.global += "\r\n" + Resources["ROADMAPWEEK_HEBERGEMENT"] + " \n " + i.hosting + " \n";
                    }

                    if (!String.IsNullOrEmpty(i.personalMessage))
                    {
                        i.global += "\n " + Resources["COSTPAGE_COMMENT"] + "\n" + i.personalMessage + "\n";
                    }

                    i.day = "  " + i.datePlanned?.ToString("dddd") + " " + i.datePlanned?.ToShortDateString() + " " + i.datePlanned?.ToShortTimeString();

                    i.sigleWorkers += "  ";
                }

                // Only this collection changes; the other three keep whatever their own loads last
                // put in them.
                CurrentWeeksThree.ReplaceRange(currentweeks);//On vide la liste pour la remplire avec les RM actuel


            }
            catch (Exception ex)
            {
                await UserDialogs.Instance.AlertAsync($"Impossible de charger les données : {ex.Message}", "Erreur");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
