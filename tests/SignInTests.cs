// Tests of issue "Company server stand-in; sign in, forgot password, navigation": signing in through
// the login page against the server stand-in, its refusals, the forgotten password request, and the
// home page buttons and side menu entries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using APPSaisieFrais.Views.Home;
using APPSaisieFrais.Views.Login;
using APPSaisieFrais.Views.Menu;
using SaisieFrais.Host;
using Xamarin.Forms;
using Xunit;

namespace APPSaisieFrais.Tests
{
    /// <summary>
    /// Each test signs in through a PhoneFixture held in this field and disposed with the class
    /// instance; xUnit builds a new instance for every test, so no phone or stored properties carry
    /// over between tests.
    /// </summary>
    public sealed class SignInTests : IDisposable
    {
        readonly PhoneFixture phones = new PhoneFixture();

        public void Dispose() => phones.Dispose();

        /// <summary>
        /// Looks up the French text for a key, so assertions follow the app's translation tables
        /// instead of hard-coding the wording of buttons and alerts.
        /// </summary>
        internal static string T(string key) => PhoneFixture.Text("fr", key);

        /// <summary>
        /// True from the 10th to the 17th inclusive: on the 9th or the 18th it is false, on the
        /// 10th and 17th true. Tests whose first page depends on the run date branch on it.
        /// </summary>
        internal static bool MileageDays => DateTime.Today.Day >= 10 && DateTime.Today.Day <= 17;

        /// <summary>
        /// Reads App.Properties on the UI thread and turns a missing key into null, so tests can
        /// assert that nothing was stored with Assert.Null.
        /// </summary>
        static object Property(Phone phone, string key) => phone.OnUi(() => phone.App.Properties.TryGetValue(key, out var v) ? v : null);

        [Fact]
        public void SigningInSavesTheWorkerOpensTheHomePageAndUnlocksTheMenu()
        {
            // Disposing the fixture at the end of the test stops the server; its constructor has
            // already pointed the app's server setting at it.
            using var server = new ServerFixture();
            var phone = phones.SignIn("lmartin");

            var screen = phone.Screen();
            Assert.StartsWith("== HomePage", screen);
            Assert.DoesNotContain("[stack", screen); // the login page is gone
            Assert.Contains("gestures on", screen);
            // IsType checks that the worker id is stored as a long, not only that it equals 15.
            Assert.Equal(15L, Assert.IsType<long>(Property(phone, "idWorker")));
            Assert.Equal("Martin Laure", Property(phone, "name"));
            Assert.Equal(3L, Property(phone, "workerType"));
            Assert.Equal(1L, Property(phone, "idCompany"));
            Assert.Equal("EF-456-GH", Property(phone, "registration"));
            // Only the date part is compared, so the time of day stored with the reading does not
            // matter.
            Assert.Equal(DateTime.Today, Assert.IsType<DateTime>(Property(phone, "lastEditKm")).Date);
            Assert.Equal(18230L, Property(phone, "mileage"));
            Assert.Equal("lmartin", Property(phone, "login"));

            screen = phone.Run("menu");
            Assert.StartsWith("== MenuPage", screen);
            Assert.Contains("LblName: Martin Laure", screen);

            // the password is kept in the phone's secure storage, not in the app's properties
            phone.Dispose();
            // The phone is disposed first so the properties file is read as that session left it.
            // The new phone from Start shows six bullets in tbxMDP, one per character of "secret".
            Assert.DoesNotContain("secret", File.ReadAllText(phones.PropertiesFile));
            Assert.Contains("Entry tbxMDP: \"••••••\"", phones.Start().Screen());
        }

        [Fact]
        public void EmptyFieldsAndBadLoginsAreRefusedOnTheLoginPage()
        {
            using var server = new ServerFixture();
            // Starts at the login page without signing in, with only the language preset.
            var phone = phones.Start(new Dictionary<string, object> { ["language"] = "FR" });

            // Tapping with both fields empty gives the LOGIN_FAIL text. Dismissing it must also
            // turn the loading indicator off.
            var screen = phone.Run("tap " + T("LOGIN_CONNECTION"));
            Assert.Contains($"\"{T("LOGIN_CONNECTIONLABEL")}\": {T("LOGIN_FAIL")}", screen);
            Assert.Contains("loading off", phone.Run("ok"));

            // An unknown login and a known login with a wrong password must both get the same
            // refusal, and the screen must not contain a "#" character.
            foreach (var (login, password) in new[] { ("inconnu", "secret"), ("jdupont", "faux") })
            {
                phone.Run("type tbxId " + login);
                phone.Run("type tbxMDP " + password);
                screen = phone.Run("tap " + T("LOGIN_CONNECTION"));
                Assert.Contains($"DIALOG alert \"{T("LBL_ERROR")}\": Identifiant ou mot de passe incorrect.", screen);
                Assert.DoesNotContain("#", screen);
                phone.Run("ok");
            }
            Assert.IsType<LoginPage>(phone.VisiblePage);
            Assert.Null(Property(phone, "login"));
            // Before a sign-in the side menu cannot be opened, so the menu command reports an
            // error.
            Assert.StartsWith("error:", phone.Run("menu"));
        }

        [Fact]
        public void AnAppOlderThanTheServerAcceptsGetsTheUpdatePromptAndItsStoreLink()
        {
            // The seed copy raises the required app version. Replace needs the exact spacing of
            // the seed JSON; if it does not match, the data is unchanged and the test fails.
            using var server = new ServerFixture(d => d.Replace("\"minAppVersion\": \"1.0.0\"", "\"minAppVersion\": \"2.0.0\""));
            var phone = phones.SignIn("jdupont");

            Assert.Contains(string.Format(T("LBL_BAD_VERSION"), "2.0.0"), phone.Screen());
            phone.Run("ok");
            // Dismissing the prompt with ok must not open the store link.
            Assert.DoesNotContain(phone.Reports, r => r.Contains("opened uri"));

            phone.Run("tap " + T("LOGIN_CONNECTION"));
            phone.Run("cancel"); // the store button is the prompt's cancel button
            Assert.Contains(phone.Reports, r => r.StartsWith("phone: opened uri https://"));
            Assert.IsType<LoginPage>(phone.VisiblePage);
            // Refusing the old app stores no worker, even though the credentials are valid.
            Assert.Null(Property(phone, "idWorker"));
        }

        [Fact]
        public void SigningInWithoutTheServerShowsTheNetworkAlert()
        {
            // No server is started. The port was free when FreePort released it, so nothing
            // listens there and the connection attempt fails.
            Environment.SetEnvironmentVariable("SAISIEFRAIS_SERVER_URL", "http://127.0.0.1:" + ServerFixture.FreePort());
            var phone = phones.SignIn("jdupont");

            var screen = phone.Screen();
            Assert.Contains($"\"{T("LBL_ERROR")}\": {T("LOGIN_NETWORK_FAIL")}", screen);
            // After the failure, no loading text may remain on screen.
            Assert.DoesNotContain("loading:", screen);
            phone.Run("ok");
            Assert.IsType<LoginPage>(phone.VisiblePage);
        }

        [Fact]
        public void AWorkerWithoutThisMonthsReadingGetsTheCarMileagePageFromThe10thToThe17th()
        {
            using var server = new ServerFixture();
            var phone = phones.SignIn("jdupont"); // reading 40 days ago

            var screen = phone.Screen();
            Assert.DoesNotContain("[stack", screen);
            // A reading 40 days old is always from an earlier month, so the mileage page appears
            // whenever the date falls in the 10th–17th window.
            if (MileageDays)
            {
                Assert.StartsWith("== EditKmPage", screen);
                Assert.Contains(T("LOGIN_CAR_MILEAGE_TODO"), screen);
            }
            else Assert.StartsWith("== HomePage", screen);
            Assert.Equal("AB-123-CD", Property(phone, "registration"));
        }

        [Fact]
        public void AReadingFromThisMonthLastYearIsNotThisMonths()
        {
            // 365 days back falls in the same calendar month one year earlier, so a check on the
            // month alone would count it as this month's reading. The expected page shows the year
            // is compared too.
            using var server = new ServerFixture(d => d.Replace("\"lastCarsKmDaysAgo\": 40", "\"lastCarsKmDaysAgo\": 365"));
            var phone = phones.SignIn("jdupont");

            Assert.StartsWith(MileageDays ? "== EditKmPage" : "== HomePage", phone.Screen());
        }

        [Fact]
        public void ForgotPasswordWarnsWithoutLoginSendsNothingOnCancelAndShowsTheServersAnswer()
        {
            // The listener takes a free port but never accepts connections. Pending() then shows
            // whether the app tried to reach the server at all.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Environment.SetEnvironmentVariable("SAISIEFRAIS_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            var phone = phones.Start(new Dictionary<string, object> { ["language"] = "FR" });
            try
            {
                // With tbxId empty, the request is refused on the phone before any confirmation is
                // asked.
                Assert.Contains(T("LOGIN_FORGOTPWD_MISSUSER"), phone.Run("tap " + T("LOGIN_FORGOTPWD")));
                phone.Run("ok");
                phone.Run("type tbxId jdupont");
                Assert.Contains(T("LOGIN_CONFIRM_PWDFORGOT"), phone.Run("tap " + T("LOGIN_FORGOTPWD")));
                Assert.DoesNotContain("DIALOG", phone.Run("cancel"));
                // Cancelling the confirmation sends nothing, so no connection waits on the
                // listener.
                Assert.False(listener.Pending());
            }
            finally { listener.Stop(); }

            // A real server and mail server now answer. tbxId still holds jdupont, so the next tap
            // asks for confirmation again, and ok sends the request.
            using var server = new ServerFixture();
            using var mail = new MileageTests.MailServer();
            phone.Run("tap " + T("LOGIN_FORGOTPWD"));
            Assert.Contains($"\"{T("BTN_INFO")}\": Un e-mail pour choisir un nouveau mot de passe a été envoyé à l'adresse du compte jdupont : jean.dupont@example.test.", phone.Run("ok"));
            // The mail must reach the address the server stores for the account, the same one
            // shown in the info dialog.
            Assert.Equal("jean.dupont@example.test", mail.Received().to);
            phone.Run("ok");
            phone.Run("type tbxId inconnu");
            phone.Run("tap " + T("LOGIN_FORGOTPWD"));
            var screen = phone.Run("ok");
            // An unknown login is reported in an info dialog, not an error alert, and the text
            // must not contain "#".
            Assert.Contains($"\"{T("BTN_INFO")}\": Identifiant inconnu.", screen);
            Assert.DoesNotContain("#", screen);
        }

        [Fact]
        public void EachHomeButtonAndMenuEntryOpensItsPage()
        {
            using var server = new ServerFixture();
            var phone = phones.SignIn("lmartin");
            // Each pair is a text key shared by a home button and a menu row, with the page it
            // must open.
            var pages = new[]
            {
                ("MENU_CHARGE", nameof(ListCostPage)), ("MENU_MILEAGECOST", nameof(Views.Charge.EditCostMileagePage)),
                ("MENU_ROADMAP", nameof(Views.Roadmap.RoadMapWeek)), ("MENU_MILEAGE", nameof(EditKmPage)),
            };
            // First through the home page buttons, going back to the home page after each one.
            foreach (var (key, page) in pages)
            {
                Assert.StartsWith($"== {page}", phone.Run("tap " + T(key)));
                Assert.StartsWith("== HomePage", phone.Run("back"));
            }
            // Then through the side menu, which has five rows for this worker and must close once
            // a row is chosen.
            foreach (var (key, page) in pages)
            {
                Assert.Contains("ListViewMenu: 5 rows", phone.Run("menu"));
                var screen = phone.Run("row ListViewMenu " + T(key));
                Assert.StartsWith($"== {page}", screen);
                Assert.Contains("menu: closed", screen);
            }
            phone.Run("menu");
            Assert.StartsWith("== HomePage", phone.Run("row ListViewMenu " + T("MENU_HOMEPAGE")));
        }

        [Fact]
        public void WithoutRegistrationNeitherHomeNorMenuOffersCarMileage()
        {
            using var server = new ServerFixture();
            // This worker signs in without a car registration.
            var phone = phones.SignIn("sbernard");

            var screen = phone.Screen();
            Assert.StartsWith("== HomePage", screen);
            Assert.Contains("[" + T("MENU_ROADMAP") + "]", screen);
            Assert.DoesNotContain(T("MENU_MILEAGE"), screen);
            screen = phone.Run("menu");
            // One row fewer than the five lmartin gets, because the mileage entry is dropped.
            Assert.Contains("ListViewMenu: 4 rows", screen);
            Assert.DoesNotContain(T("MENU_MILEAGE"), screen);

            // properties with no registration stored at all: the pages open as the menu does
            phone = phones.Start(new Dictionary<string, object> { ["language"] = "FR" });
            // Pages built directly, with no registration key stored, still show btnKM and enable
            // btnAddCost.
            Assert.True(phone.OnUi(() => new HomePage().FindByName<Button>("btnKM").IsVisible));
            Assert.True(phone.OnUi(() => new ListCostPage().FindByName<ToolbarItem>("btnAddCost").IsEnabled));
        }
    }
}
