// Tests of issue "Mileage cost and car mileage": the mileage cost form (rate per km of the chosen
// country, checks, posting, the cost list), the car's odometer reading, and the "not my car" mail
// received by Debian's aiosmtpd.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using APPSaisieFrais.Views.Home;
using LIBSaisieFrais.Models;
using Newtonsoft.Json;
using SaisieFrais.Host;
using Xunit;
using static APPSaisieFrais.Tests.SignInTests;

namespace APPSaisieFrais.Tests
{
    public sealed class MileageTests : IDisposable
    {
        /// <summary>
        /// One HttpClient is shared by all tests and used only to read what the server has stored.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        readonly PhoneFixture phones = new PhoneFixture();

        public void Dispose() => phones.Dispose();

        /// <summary>
        /// Fetches server BaseUrl plus path, blocking on the result with GetAwaiter().GetResult(),
        /// and deserializes the JSON into the requested type with Newtonsoft.
        /// </summary>
        static T Get<T>(ServerFixture server, string path) =>
            JsonConvert.DeserializeObject<T>(http.GetStringAsync(server.Server.BaseUrl + path).GetAwaiter().GetResult());

        /// <summary>
        /// Signs a worker in and taps the mileage cost menu entry, returning the phone with that
        /// form open.
        /// </summary>
        Phone OpenMileageCost()
        {
            var phone = phones.SignIn("lmartin");
            phone.Run("tap " + T("MENU_MILEAGECOST"));
            return phone;
        }

        /// <summary>The car mileage page, whichever way the sign-in brings the worker there today.</summary>
        Phone OpenCarMileage(string login)
        {
            var phone = phones.SignIn(login);
            // When sign-in already lands on EditKmPage, an ok dismisses what waits there;
            // otherwise the menu entry opens the page. Either way the assert below requires that
            // page.
            if (phone.VisiblePage is EditKmPage) phone.Run("ok");
            else phone.Run("tap " + T("MENU_MILEAGE"));
            Assert.IsType<EditKmPage>(phone.VisiblePage);
            return phone;
        }

        [Fact]
        public void AMileageCostIsPricedPerKmOfTheCountryPostedAndListed()
        {
            // The using declaration disposes the server when the test method ends.
            using var server = new ServerFixture();
            var phone = OpenMileageCost();

            var screen = phone.Screen();
            Assert.Contains("Picker country: France (of France, Espagne, Italie)", screen); // the company's country
            Assert.Contains("Picker subCategory: " + T("MILEAGE_LBLCATEGORY"), screen);
            Assert.Contains("totalttc: \"60\"", phone.Run("type numberKms 120")); // 0.5 × 120
            Assert.Contains("totalttc: \"36\"", phone.Run("pick country Italie")); // 0.3 × 120
            // Choosing France again brings the total back to 60: the kilometres typed earlier are
            // kept and the total is recomputed for each country picked.
            Assert.Contains("totalttc: \"60\"", phone.Run("pick country France"));
            phone.Run("type edtCommentaire Client Reims");

            // Accepting posts the cost and shows a success alert; the text returned by Run
            // contains the alert's title and message.
            Assert.Contains($"\"{T("LBL_SUCCESS")}\": {T("EDITCOSTPAGE_SUCCESS")}", phone.Run("tap " + T("BTN_ACCEPT")));
            // After the success is confirmed, the form is cleared so that a new cost can be
            // entered.
            screen = phone.Run("ok");
            Assert.Contains("numberKms: \"\"", screen);
            Assert.Contains("totalttc: \"\"", screen);
            Assert.Contains("edtCommentaire: \"\"", screen);

            // The server holds exactly one charge for worker 15, the one just posted.
            var charge = Assert.Single(Get<CostCustom[]>(server, "/cost/charges?idWorker=15"));
            var cost = Get<LIBSaisieFrais.Models.CostPage>(server, "/cost/cost?idCompany=1&index=" + charge.index);
            Assert.Equal(1594, cost.subCategory.IdEnumChargeType);
            // The stored description is "Km saisis : ", then the kilometres, a space and the
            // comment: 120 and the comment typed above.
            Assert.Equal("Km saisis : 120 Client Reims", cost.description);
            // The stored amount is the 60 shown on the form.
            Assert.Equal(60m, cost.amount);
            Assert.Equal(1, cost.country.idCountry);
            Assert.Equal(DateTime.Today, cost.dateCharge.Date);

            phone.Run("back");
            // The charge list reached from the menu shows the posted charge's index and date.
            screen = phone.Run("tap " + T("MENU_CHARGE"));
            Assert.Contains($"{charge.index} | {charge.dateCharge} | ", screen);
        }

        [Fact]
        public void AMileageCostChecksKilometresCommentDateAndCompletenessBeforePosting()
        {
            using var server = new ServerFixture();
            var phone = OpenMileageCost();

            // Accepting an empty form is refused as incomplete.
            Assert.Contains(T("EDITCOSTPAGE_ERRINCOMPLETE"), phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            // Typing a non-number raises the error as soon as the field changes, before any
            // accept.
            Assert.Contains($"\"{T("LBL_ERROR")}\": {T("MILEAGECOST_ERRNUMBERKM")}", phone.Run("type numberKms abc"));
            phone.Run("ok");
            phone.Run("type numberKms 10");
            phone.Run("type edtCommentaire " + new string('x', 251));
            // A 251-character comment is refused, and the 250-character one below is accepted, so
            // 250 is the largest length allowed.
            Assert.Contains(T("EDITCOSTPAGE_MAXLENGTHCOMMENT"), phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            phone.Run("type edtCommentaire " + new string('x', 250));
            phone.Run($"date dateCost {DateTime.Today.AddDays(1):yyyy-MM-dd}");
            // A date after today is refused.
            Assert.Contains(T("EDITCOSTPAGE_ERRDATE"), phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            phone.Run($"date dateCost {DateTime.Today.AddDays(-91):yyyy-MM-dd}");
            // A date 91 days back is not refused but asks for confirmation.
            Assert.Contains(T("EDITCOSTPAGE_CONFIRMOLDDATE"), phone.Run("tap " + T("BTN_ACCEPT")));
            Assert.DoesNotContain("DIALOG", phone.Run("cancel"));
            // The server still answers -1 for this worker's index, so cancelling posted nothing.
            Assert.Equal(-1, Get<int>(server, "/cost/index?idWorker=15"));

            phone.Run("tap " + T("BTN_ACCEPT"));
            // The success text appears only after the confirmation's ok, when the cost is posted.
            Assert.Contains(T("EDITCOSTPAGE_SUCCESS"), phone.Run("ok"));
            var charge = Assert.Single(Get<CostCustom[]>(server, "/cost/charges?idWorker=15"));
            Assert.Equal(DateTime.Today.AddDays(-91), charge.dateCharges.Date);
            // The amount is 5: 10 km at the France rate of 0.5.
            Assert.Equal(5m, charge.amount);
        }

        [Fact]
        public void TheCarReadingIsPostedForTheWorkersCarAndDated()
        {
            using var server = new ServerFixture();
            var phone = OpenCarMileage("jdupont");

            var screen = phone.Screen();
            // The page fills in the worker's car registration and last reading.
            Assert.Contains("tbxRegistration: \"AB-123-CD\"", screen);
            Assert.Contains("tbxMileage: \"45210\"", screen);
            phone.Run("type tbxMileage 45300");
            Assert.Contains($"\"{T("BTN_SUCCESS")}\": {T("MILEAGE_INFO_SUCCESS")}", phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            // A successful post stores today's date under "lastEditKm" in the phone's properties.
            Assert.Equal(DateTime.Today, ((DateTime)phone.OnUi(() => phone.App.Properties["lastEditKm"])).Date);
            phone.Dispose();

            var next = phones.Start(); // the next launch signs in with the remembered login
            screen = next.Run("tap " + T("LOGIN_CONNECTION"));
            Assert.StartsWith("== HomePage", screen); // this month's reading is there now
            // The new launch stores the reading as a long under "mileage".
            Assert.Equal(45300L, next.OnUi(() => next.App.Properties["mileage"]));
            Assert.Equal(DateTime.Today, ((DateTime)next.OnUi(() => next.App.Properties["lastEditKm"])).Date);
        }

        [Fact]
        public void TheCarReadingRefusesNonNumbersAndShowsTheServersRefusals()
        {
            using var server = new ServerFixture();
            var phone = OpenCarMileage("jdupont");
            // The stored date is kept so the end of the test can show that no failure changed it.
            var before = phone.OnUi(() => phone.App.Properties["lastEditKm"]);

            // Empty text, letters and a decimal value are each refused with a warning before
            // anything is sent.
            foreach (var text in new[] { "", "12a", "4.5" })
            {
                phone.Run("type tbxMileage " + text);
                Assert.Contains($"\"{T("BTN_WARNING")}\": {T("MILEAGE_INFO")}", phone.Run("tap " + T("BTN_ACCEPT")));
                phone.Run("ok");
            }
            phone.Run("type tbxMileage -5"); // the server answers #
            Assert.Contains($"\"{T("LBL_ERROR")}\": {T("MILEAGE_INFO_ERROR")}", phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            // Disposing the server here makes the next post fail to connect; the page shows the
            // same error alert as for a refusal.
            server.Dispose();
            phone.Run("type tbxMileage 45300"); // no server: $
            Assert.Contains($"\"{T("LBL_ERROR")}\": {T("MILEAGE_INFO_ERROR")}", phone.Run("tap " + T("BTN_ACCEPT")));
            phone.Run("ok");
            // No failed post updated "lastEditKm".
            Assert.Equal(before, phone.OnUi(() => phone.App.Properties["lastEditKm"]));
        }

        [Fact]
        public void NotMyCarMailsTheCarServiceOnlyOnceConfirmed()
        {
            using var server = new ServerFixture();
            using var mail = new MailServer();
            var phone = OpenCarMileage("lmartin");

            // The first tap only asks for confirmation; the cancel that follows sends nothing.
            Assert.Contains(T("LBL_CONFIRM_SEND_MAIL"), phone.Run("tap " + T("MILEAGE_INFO_NOTMYCAR")));
            phone.Run("cancel");
            phone.Run("tap " + T("MILEAGE_INFO_NOTMYCAR"));
            Assert.Contains($"\"{T("BTN_SUCCESS")}\": {T("LBL_MAIL_SENT")}", phone.Run("ok"));

            // Received asserts that exactly one message arrived, which also shows the cancelled
            // attempt sent none.
            var (to, subject, body) = mail.Received();
            Assert.Equal(T("MAIL_BAD_VEHICLE"), to);
            // The subject holds the car's registration, and the body starts with the worker's
            // name.
            Assert.Contains("EF-456-GH", subject);
            Assert.StartsWith("Martin Laure ", body);
        }

        [Fact]
        public void NotMyCarShowsTheErrorWhenTheMailServerIsDown()
        {
            using var server = new ServerFixture();
            var phone = OpenCarMileage("lmartin");
            // No mail server is started, and the SMTP port points at a free port where nothing
            // listens, so sending fails.
            Environment.SetEnvironmentVariable("SAISIEFRAIS_SMTP_PORT", ServerFixture.FreePort().ToString()); // nothing listens there

            phone.Run("tap " + T("MILEAGE_INFO_NOTMYCAR"));
            var screen = phone.Run("ok");
            // The failure shows a page alert titled with the error label, and no success message.
            Assert.Contains($"DIALOG page alert \"{T("LBL_ERROR")}\": ", screen);
            Assert.DoesNotContain(T("LBL_MAIL_SENT"), screen);
        }

        /// <summary>Debian's aiosmtpd on a free port, the app's mail settings pointed at it; it prints
        /// each message it receives.</summary>
        internal sealed class MailServer : IDisposable
        {
            /// <summary>
            /// The aiosmtpd child process. Dispose kills it.
            /// </summary>
            readonly Process process;
            /// <summary>
            /// Filled by the process's output event on another thread and read by Received, so both
            /// sides lock it.
            /// </summary>
            readonly StringBuilder output = new StringBuilder();

            public MailServer()
            {
                int port = ServerFixture.FreePort();
                // Runs the aiosmtpd module of the system's Python, listening on loopback at the
                // chosen port.
                var info = new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + port)
                { RedirectStandardOutput = true, UseShellExecute = false };
                // Unbuffered Python writes each printed line at once, so a message shows up in the
                // output without waiting for the buffer to fill.
                info.Environment["PYTHONUNBUFFERED"] = "1";
                process = Process.Start(info);
                process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                // These variables point the app's mail settings at this server.
                Environment.SetEnvironmentVariable("SAISIEFRAIS_SMTP_HOST", "127.0.0.1");
                Environment.SetEnvironmentVariable("SAISIEFRAIS_SMTP_PORT", port.ToString());
                // Polls every 100 ms until a TCP connection succeeds. After 15 seconds the
                // exception filter no longer matches, so the SocketException escapes and the
                // constructor throws.
                for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(100))
                {
                    try { using (new TcpClient("127.0.0.1", port)) break; }
                    catch (SocketException) when (watch.Elapsed < TimeSpan.FromSeconds(15)) { }
                }
            }

            /// <summary>The only message received: its recipient, decoded subject and body.</summary>
            public (string to, string subject, string body) Received()
            {
                string text = "";
                // Polls every 50 ms for up to 10 seconds until the output holds the end marker,
                // copying it under the lock each time.
                for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(10) && !text.Contains("END MESSAGE"); Thread.Sleep(50))
                    lock (output) text = output.ToString();
                // Exactly one start marker means exactly one message arrived.
                Assert.Single(Regex.Matches(text, "MESSAGE FOLLOWS"));
                var message = text.Substring(text.IndexOf("MESSAGE FOLLOWS")).Replace("\r", "");
                // The first blank line after the start marker separates the headers from the body.
                int blank = message.IndexOf("\n\n");
                string headers = message.Substring(0, blank), rest = message.Substring(blank);
                string Decode(string b64) => Encoding.UTF8.GetString(Convert.FromBase64String(b64));
                // The recipient is the To header's value. The subject joins every UTF-8 base64
                // encoded word in the headers, so a subject split over two words comes back whole.
                // The body is the text before "---", whitespace removed, decoded from base64.
                return (Regex.Match(headers, @"^To: (.*)$", RegexOptions.Multiline).Groups[1].Value,
                    string.Concat(Regex.Matches(headers, @"=\?utf-8\?B\?([^?]*)\?=").Select(m => Decode(m.Groups[1].Value))),
                    Decode(Regex.Replace(rest.Substring(0, rest.IndexOf("---")), @"\s", "")));
            }

            /// <summary>
            /// Kills the server and waits for it to exit before releasing the process.
            /// </summary>
            public void Dispose()
            {
                process.Kill();
                process.WaitForExit();
                process.Dispose();
            }
        }
    }
}
