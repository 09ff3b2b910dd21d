// Tests of the issue "Road map: weeks, visit detail, reports, team list", through the app's pages.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using APPSaisieFrais.ViewModels;
using APPSaisieFrais.Views.Menu;
using APPSaisieFrais.Views.Roadmap;
using SaisieFrais.Host;
using Xamarin.Forms;
using Xunit;

namespace APPSaisieFrais.Tests
{
    /// <summary>
    /// Each test instance starts its own server and phones and points SAISIEFRAIS_PDF_PATH at a
    /// fresh temporary folder, so any report files a test writes land where it can read them.
    /// </summary>
    public sealed class RoadMapTests : IDisposable
    {
        readonly ServerFixture server = new ServerFixture();
        readonly PhoneFixture phones = new PhoneFixture();
        readonly string pdfFolder = Path.Combine(Path.GetTempPath(), "saisiefrais-pdf-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The field initializer runs before the constructor body, so the previous value is saved
        /// before the constructor replaces it, and Dispose restores it.
        /// </summary>
        readonly string pdfBefore = Environment.GetEnvironmentVariable("SAISIEFRAIS_PDF_PATH");

        public RoadMapTests() => Environment.SetEnvironmentVariable("SAISIEFRAIS_PDF_PATH", pdfFolder);

        public void Dispose()
        {
            // Phones are disposed before the server they talk to.
            phones.Dispose();
            server.Dispose();
            Environment.SetEnvironmentVariable("SAISIEFRAIS_PDF_PATH", pdfBefore);
            // The folder exists only if a report was written.
            if (Directory.Exists(pdfFolder)) Directory.Delete(pdfFolder, true);
        }

        /// <summary>
        /// The French text for a key.
        /// </summary>
        static string T(string key) => PhoneFixture.Text("fr", key);
        /// <summary>
        /// The server's Monday plus whole days plus hours. For example, At(0, 7.5) is Monday at
        /// 07:30 and At(2, 21) is Wednesday at 21:00.
        /// </summary>
        DateTime At(int dayOffset, double hours) => server.Server.Monday.AddDays(dayOffset).AddHours(hours);
        /// <summary>
        /// Date and time in the current culture's short forms, as the cards show them.
        /// </summary>
        static string When(DateTime d) => d.ToShortDateString() + " " + d.ToShortTimeString();
        /// <summary>
        /// Latin1 maps each byte of the PDF to one character, so the text inside it can be
        /// searched.
        /// </summary>
        string Pdf(int idServices) => Encoding.Latin1.GetString(File.ReadAllBytes(Path.Combine(pdfFolder, idServices + ".pdf")));

        /// <summary>
        /// Week number under the current culture's calendar, with weeks starting on Monday and the
        /// first full week counting as week one, as the page titles number them.
        /// </summary>
        static int Week(DateTime d) =>
            CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstFullWeek, DayOfWeek.Monday);

        /// <summary>jdupont's visit detail: the road map from the menu, then the card of that shop.</summary>
        Phone OnVisit(string swipe, string shop)
        {
            var phone = Session.SignIn(phones, "jdupont");
            Session.Menu(phone, "MENU_ROADMAP");
            if (swipe != null) phone.Run("swipe " + swipe);
            phone.Run("row " + shop);
            Assert.IsType<RoadMapDetail>(phone.VisiblePage);
            return phone;
        }

        [Fact]
        public void RoadMapShowsFourWeeksOfDayCardsSwipesAndOpensAVisit()
        {
            var phone = Session.SignIn(phones, "jdupont");
            var screen = Session.Menu(phone, "MENU_ROADMAP");
            Assert.IsType<RoadMapWeek>(phone.VisiblePage);
            var d = At(0, 8);
            Session.Shows(screen, "== RoadMapWeek page 1/4", $"title:[{T("ROADMAPWEEK_TITLE")} {Week(At(0, 0))}]", "ListView CurrentWeeks: 3 rows",
                $"[0]   {d:dddd} {When(d)} | JDU, MPE, ALE, LMA   | 5001 | Supermarché Les Tilleuls | Distribution Centre Est | Inventaire |",
                T("ROADMAPWEEK_ALLER") + " / Train Paris-Est 06:12 - Reims 06:58", T("ROADMAPWEEK_RETOUR") + " / Train Reims 19:02 - Paris-Est 19:48",
                T("COSTPAGE_COMMENT") + " / Prévoir les badges d'accès.", T("ROADMAPWEEK_HEBERGEMENT") + "  /  Hôtel de la Gare, 3 rue de la Gare",
                "| -1 | Formation sécurité | Formation |  / " + T("ROADMAPWEEK_EMPTY_INFORMATION"));

            // Index 0 is unused because the first page is checked above; each later page has its
            // own title element and one shop.
            string[] names = { null, "titleOne", "titleTwo", "titleThree" };
            string[] shops = { null, "5003 | Jardinerie Verte", "5004 | Pharmacie Centrale", "5005 | Librairie du Centre" };
            // Each left swipe moves one page: page week+1 of 4, titled with the week number of
            // Monday plus 7·week days.
            for (int week = 1; week < 4; week++)
                Session.Shows(phone.Run("swipe left"), $"page {week + 1}/4", $"{names[week]}:[{T("ROADMAPWEEK_TITLE")} {Week(At(7 * week, 0))}]", ": 1 row", shops[week]);
            // "swipe 1" jumps straight back to the first page.
            Assert.Contains("page 1/4", phone.Run("swipe 1"));

            // a card without a visit does nothing; a visit's card opens it
            screen = phone.Run("row CurrentWeeks Formation sécurité");
            // Tapping a card with no visit leaves the week page visible.
            Assert.IsType<RoadMapWeek>(phone.VisiblePage);
            Assert.DoesNotContain("[stack", screen);
            Assert.Contains($"== RoadMapDetail \"{When(At(2, 21))}\"", phone.Run("row CurrentWeeks Hypermarché du Lac"));
            Assert.Contains("page 1/4", phone.Run("back"));
            // The first phone is disposed before a second worker signs in.
            phone.Dispose();

            // the home page's button opens it too (lmartin: reading of today, so no odometer notice)
            var home = Session.SignIn(phones, "lmartin");
            // The second worker lands on the home page, which has its own road map button.
            Assert.IsType<HomePage>(home.VisiblePage);
            screen = home.Run("tap " + T("MENU_ROADMAP"));
            Assert.IsType<RoadMapWeek>(home.VisiblePage);
            Session.Shows(screen, "ListView CurrentWeeks: 1 row", "Supermarché Les Tilleuls", T("COSTPAGE_COMMENT") + " / Visite de contrôle qualité.");
        }

        [Fact]
        public void TheCurrentWeekFillsItsListOnTheUiThreadAndTheDatedWeekPageMakesAPagePerDay()
        {
            var phone = Session.SignIn(phones, "jdupont");
            Session.Menu(phone, "MENU_ROADMAP");
            var model = (RoadMapWeekViewModel)phone.OnUi(() => phone.VisiblePage.BindingContext);
            // The UI thread's managed id, to compare with the threads that raise collection
            // changes.
            int ui = phone.OnUi(() => Environment.CurrentManagedThreadId);
            var threads = new ConcurrentQueue<int>();
            model.CurrentWeeks.CollectionChanged += (s, e) => threads.Enqueue(Environment.CurrentManagedThreadId);
            // The load runs twice in this test: once when the page opened, and again here with the
            // handler attached.
            phone.OnUi(() => model.LoadCurrentWeeksCommand.Execute(null));
            Assert.Contains("ListView CurrentWeeks: 3 rows", phone.Run("screen"));
            // The reload raised exactly two collection changes, both on the UI thread.
            Assert.Equal(new[] { ui, ui }, threads);

            var pages = phone.OnUi(() => { var week = new RoadMapWeek(DateTime.Today) { ItemsSource = model.CurrentWeeks }; return week.Children.ToList(); });
            // The dated week page makes one ContentPage per item, each bound to its item in the
            // same order.
            Assert.Equal(model.CurrentWeeks, pages.Select(p => Assert.IsType<ContentPage>(p).BindingContext));
        }

        [Fact]
        public void VisitDetailShowsTheVisitAndItsToolbarOpensProcedureReportsAndCalls()
        {
            var phone = OnVisit(null, "Supermarché Les Tilleuls");
            var screen = phone.Screen();
            Assert.Contains($"== RoadMapDetail \"{When(At(0, 8))}\"", screen);
            Assert.Contains(" Supermarché Les Tilleuls | 5001 |  51100 Reims | " + T("ROADMAPDETAIL_MAG_CODE") + "MAG-0412 |  12 avenue des Tilleuls |  Zone commerciale Est | (image) | [03 26 11 22 33] | Morel Claire /  06 98 76 54 32 | "
                + T("ROADMAPDETAIL_MALL") + "Centre commercial Les Arcades /  Entrée fournisseurs, quai 3 /  Accueil de la galerie /  06 11 22 33 44 | "
                + T("ROADMAPDETAIL_STOCK") + "1300000 | " + T("ROADMAPDETAIL_CUSTOMER_STAFF") + "4 | Inventaire complet du magasin, réserve comprise.", screen);
            Session.Shows(screen, $"[0] Chef d'équipe | 1 | {At(0, 7.5).ToShortTimeString()}", $"[2] Opérateur renfort | 2 | {At(0, 10).ToShortTimeString()}",
                $"[3] Martin Laure | LMA | {At(0, 10).ToShortTimeString()}");

            // The procedure button opens the browser and records a report whose path ends with the
            // shop's category.
            Assert.Contains("* phone: opened browser https://documents.example/", phone.Run("tap " + T("ROADMAPDETAIL_PROCEDURELBL")));
            Assert.EndsWith("/Supermarches", phone.Reports.Last());
            // All three reports are written to one file named after the service id, so each tap
            // replaces it and its title is checked right after.
            var file = Path.Combine(pdfFolder, "5001.pdf");
            foreach (var (key, title) in new[] { ("ROADMAPDETAIL_APPELPREPALBL", "Appel de préparation"), ("ROADMAPDETAIL_FIRSTINVENTORYLBL", "Dernier inventaire"), ("ROADMAPDETAIL_PREVISITLBL", "Rappel des consignes") })
            {
                screen = phone.Run("tap " + T(key));
                Assert.Contains("* phone: opened file " + file, screen);
                Assert.StartsWith("%PDF-", Pdf(5001));
                Assert.Contains(title, Pdf(5001));
            }
            // The report is written in the chosen language.
            Assert.Contains("Langue : Français", Pdf(5001));
            Assert.Contains("* phone: dialed 03 26 11 22 33", phone.Run("tap " + T("ROADMAPDETAIL_CUSTOMERLBL")));
            Assert.Contains("* phone: dialed 06 98 76 54 32", phone.Run("tap " + T("ROADMAPDETAIL_CUSTOMERCONTACTLBL")));
            Assert.Contains("* phone: dialed 06 11 22 33 44", phone.Run("tap " + T("ROADMAPDETAIL_MALLLBL")));
            Assert.Contains("* phone: dialed 03 26 11 22 33", phone.Run("tap customerCall"));
        }

        [Fact]
        public void VisitWithoutProcedureReportsOrNumbersGivesItsNotices()
        {
            var phone = OnVisit("2", "Jardinerie Verte");
            // Taps a button, by its text or, for customerCall, by name, and expects an alert
            // titled with the given title or else the button's own text, with no phone action; ok
            // closes it.
            void Notice(string button, string message, string title = null)
            {
                var screen = phone.Run("tap " + (button == "customerCall" ? button : T(button)));
                Assert.Contains($"\"{title ?? T(button)}\": {T(message)} [{T("BTN_ACCEPT")}]", screen);
                Assert.DoesNotContain("* phone:", screen);
                phone.Run("ok");
            }
            Notice("ROADMAPDETAIL_PROCEDURELBL", "ROADMAPDETAIL_PROCEDUREELBLERR");
            Notice("ROADMAPDETAIL_APPELPREPALBL", "ROADMAPDETAIL_APPELPREPA", T("BTN_INFO"));
            Notice("ROADMAPDETAIL_FIRSTINVENTORYLBL", "ROADMAPDETAIL_FIRSTINVENTORY", T("BTN_INFO"));
            Notice("ROADMAPDETAIL_PREVISITLBL", "ROADMAPDETAIL_PREVISIT", T("BTN_INFO"));
            Notice("ROADMAPDETAIL_CUSTOMERCONTACTLBL", "ROADMAPDETAIL_CUSTOMERCONTACTLBLERR");
            Notice("ROADMAPDETAIL_MALLLBL", "ROADMAPDETAIL_MALLLBLERR");
            // No report file is written for a visit without reports.
            Assert.False(File.Exists(Path.Combine(pdfFolder, "5003.pdf")));
            Assert.IsType<RoadMapDetail>(phone.VisiblePage);

            // Hypermarché du Lac has no shop number: the toolbar and the card's phone button say so
            phone.Run("back");
            phone.Run("swipe 1");
            phone.Run("row CurrentWeeks Hypermarché du Lac");
            Notice("ROADMAPDETAIL_CUSTOMERLBL", "ROADMAPDETAIL_CUSTOMERLBLERR");
            // The card's call button gives the same notice, titled with the toolbar button's text.
            Notice("customerCall", "ROADMAPDETAIL_CUSTOMERLBLERR", T("ROADMAPDETAIL_CUSTOMERLBL"));
        }

        [Fact]
        public void PreVisitReportComesInTheChosenLanguage()
        {
            var phone = Session.SignIn(phones, "mgarcia", "ES");
            Session.Menu(phone, "MENU_ROADMAP", "es");
            phone.Run("row CurrentWeeks Supermercado La Plaza");
            var screen = phone.Run("tap " + PhoneFixture.Text("es", "ROADMAPDETAIL_PREVISITLBL"));
            Assert.Contains("* phone: opened file " + Path.Combine(pdfFolder, "6001.pdf"), screen);
            Session.Shows(Pdf(6001), "Recordatorio de instrucciones", "Idioma : Español");
            // The French title is absent, so the whole report follows the chosen language.
            Assert.DoesNotContain("Rappel des consignes", Pdf(6001));
        }

        [Fact]
        public void StaffingRowOpensItsTeamWithAlternatingRowsAndTappingAMemberDialsOrSaysThereIsNoNumber()
        {
            var phone = OnVisit(null, "Supermarché Les Tilleuls");
            // Tapping a staffing row opens that row's team list.
            var screen = phone.Run("row #2 Opérateur renfort");
            var page = Assert.IsType<RoadMapDetailList>(phone.VisiblePage);
            Session.Shows(screen, "ListView #1: 4 rows", $"[0] Dupont Jean | JDU | Agence Paris Est | {At(0, 7.5).ToShortTimeString()}",
                $"[2] Leroy Alice | ALE | Agence Reims | {At(0, 8).ToShortTimeString()}", $"[3] Martin Laure | LMA | Direction régionale | {At(0, 10).ToShortTimeString()}");
            var colours = phone.OnUi(() =>
            {
                // The list is the first child of the first child of the page's StackLayout
                // content.
                var list = (ListView)((StackLayout)((StackLayout)page.Content).Children[0]).Children[0];
                // TemplatedItems gives the cell built for each row, so the test reads the colour
                // actually applied.
                return Enumerable.Range(0, 4).Select(i => ((ViewCell)list.TemplatedItems[i]).View.BackgroundColor).ToArray();
            });
            // Rows alternate between two colours: even rows get the first, odd rows the second.
            Assert.Equal(new[] { "#dfe3f5", "#f2f4fb", "#dfe3f5", "#f2f4fb" }.Select(Color.FromHex), colours);

            Assert.Contains("* phone: dialed 06 23 45 67 89", phone.Run("row Petit Marc"));
            screen = phone.Run("row Leroy Alice");
            // A member with no number gets an info alert and nothing is dialled.
            Assert.Contains($"DIALOG alert \"{T("BTN_INFO")}\": {T("ROADMAPDETAIL_CUSTOMERCONTACTLBLERR")}", screen);
            Assert.DoesNotContain("dialed", screen);
            phone.Run("ok");
            // After the alert the same team page stays visible.
            Assert.Same(page, phone.VisiblePage);
            phone.Run("back");
            Assert.IsType<RoadMapDetail>(phone.VisiblePage);
        }
    }
}
