// Tests of the issue "Costs: list, view, delete, add from a receipt photo", through the app's pages.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using APPSaisieFrais.ViewModels;
using APPSaisieFrais.Views.Home;
using Newtonsoft.Json.Linq;
using SaisieFrais.Host;
using Xamarin.Forms;
using Xunit;

namespace APPSaisieFrais.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
    /// own server, phones and temporary folder.
    /// </summary>
    public sealed class CostTests : IDisposable
    {
        readonly ServerFixture server = new ServerFixture();
        readonly PhoneFixture phones = new PhoneFixture();
        /// <summary>
        /// A GUID in the folder name keeps one run's receipts and documents apart from any other
        /// run's.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "saisiefrais-costs-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Read once when the class is loaded, so every day offset in every test counts from the
        /// same day, even if the clock passes midnight during the run.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;

        /// <summary>
        /// The phones are released before the server they were signed in to; the recursive delete
        /// also removes every receipt and document the tests wrote into the folder.
        /// </summary>
        public void Dispose()
        {
            phones.Dispose();
            server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Looks up the French text of a resource key, so the assertions follow the app's
        /// translations.
        /// </summary>
        static string T(string key) => PhoneFixture.Text("fr", key);
        /// <summary>
        /// A positive count goes back from Today and a negative one goes forward, so Day(-1) is
        /// tomorrow; InvariantCulture keeps the given digits and separators whatever culture the
        /// machine uses.
        /// </summary>
        static string Day(int daysAgo, string format = "dd/MM/yyyy") => Today.AddDays(-daysAgo).ToString(format, CultureInfo.InvariantCulture);
        /// <summary>
        /// The current two-digit year followed by 0005, the number that comes after the worker's
        /// four stored costs.
        /// </summary>
        static readonly string NewIndex = "007-" + DateTime.Now.ToString("yy") + "0005"; // jdupont has 4 costs
        /// <summary>
        /// Returns the screen after the accept tap, where any confirm or alert raised by posting
        /// shows.
        /// </summary>
        static string Post(Phone phone) => phone.Run("tap " + T("BTN_ACCEPT"));

        /// <summary>
        /// Fails at once when the server kept nothing under the index, so the later field checks
        /// never run on a null charge.
        /// </summary>
        JObject Stored(string index)
        {
            var json = server.Server.StoredCharge(index);
            Assert.NotNull(json);
            return JObject.Parse(json);
        }

        /// <summary>jdupont on the edit page of a photographed receipt from two days ago.</summary>
        Phone Editing(out string receipt, bool open = true)
        {
            // The receipt is drawn fresh for each test and dated two days back, which passes the
            // date checks on posting.
            receipt = Path.Combine(folder, "receipt.png");
            OcrTests.DrawReceipt(receipt, "BOULANGERIE DUPONT", "Date: " + Day(2) + " 12:34", "TOTAL TTC 23,40 EUR");
            var phone = Session.SignIn(phones, "jdupont");
            Session.Menu(phone, "MENU_CHARGE");
            // The photo is queued before the add tap, which consumes it; with open false the
            // caller can first change the camera or the queued photo.
            phone.Run("photo " + receipt);
            if (open) phone.Run("tap btnAddCost");
            return phone;
        }

        [Fact]
        public void ListShowsTheWorkersCostsAndTotalPullToRefreshReloadsAndSpanishTranslatesStatuses()
        {
            var phone = Session.SignIn(phones, "jdupont");
            var screen = Session.Menu(phone, "MENU_CHARGE");
            Assert.IsType<ListCostPage>(phone.VisiblePage);
            // Concatenating the decimal formats it with the current culture, as {:C} does for the
            // row amounts; rows [0] and [3] pin the order, with the cost from two days back first
            // and the one from 35 days back last.
            Session.Shows(screen, "ListView listCosts: 4 rows", "[Total : " + 245.80m + " €]",
                $"[0] (image) | 007-260001 | {Day(2)} | {18.50m:C} | En attente de contrôle",
                $"[3] (image) | 007-260004 | {Day(35)} | {45.00m:C} | Refusée");

            // the back office deletes a cost: pulling the list reloads it
            Session.Post(server, "/cost/delete", "{\"index\":\"007-260002\"}");
            // The pull reloads the list: 245.80 less the cost the back office deleted gives
            // 125.80, so that cost was 120.00.
            screen = phone.Run("refresh listCosts");
            Session.Shows(screen, "ListView listCosts: 3 rows", "[Total : " + 125.80m + " €]");
            Assert.DoesNotContain("007-260002", screen);
            phone.Dispose();

            // ES is the stored language, so the menu row is looked up in Spanish and the statuses
            // must match the Spanish resource texts.
            screen = Session.Menu(Session.SignIn(phones, "mgarcia", "ES"), "MENU_CHARGE", "es");
            Session.Shows(screen, "ListView listCosts: 2 rows",
                $"| 012-260001 | {Day(5)} | {14.90m:C} | {PhoneFixture.Text("es", "LISTCOSTPAGE_LBLWAITINGPAY")}",
                $"| 012-260002 | {Day(12)} | {9.60m:C} | {PhoneFixture.Text("es", "LISTCOSTPAGE_LBLPAID")}");
        }

        /// <summary>
        /// The first assert checks that the add button is on screen at all, so a missing button is
        /// never taken for an enabled one.
        /// </summary>
        bool AddIsOff(string login)
        {
            var phone = Session.SignIn(phones, login);
            var screen = Session.Menu(phone, "MENU_CHARGE");
            // The phone is closed before the checks, so a failing assert does not leave it open.
            phone.Dispose();
            Assert.Contains("btnAddCost:[" + T("LISTCOSTPAGE_ADD"), screen);
            return screen.Contains("btnAddCost:[" + T("LISTCOSTPAGE_ADD") + " (disabled)]");
        }

        [Fact]
        public void FromThe18thAddIsOffForARegistrationWhoseLastReadingIsNotFromThisMonth()
        {
            // The rule only applies from day 18 of the month, so the expected state of the first
            // worker's button depends on the day the test runs.
            bool from18th = Today.Day >= 18;
            Assert.Equal(from18th, AddIsOff("jdupont")); // last reading 40 days ago
            Assert.False(AddIsOff("lmartin"));           // reading today
            Assert.False(AddIsOff("mgarcia"));           // no registration
            // the same month of last year is not this month
            int yearAgo = (Today - Today.AddYears(-1)).Days;
            // The edit moves the seeded last reading from 40 days back to yearAgo days back.
            using (new ServerFixture(d => d.Replace("\"lastCarsKmDaysAgo\": 40,", "\"lastCarsKmDaysAgo\": " + yearAgo + ",")))
                Assert.Equal(from18th, AddIsOff("jdupont"));
        }

        [Fact]
        public void TappingARowShowsTheCostItsPhotoEnlargesAndBackReturnsToTheList()
        {
            var phone = Session.SignIn(phones, "jdupont");
            Session.Menu(phone, "MENU_CHARGE");
            var screen = phone.Run("row listCosts 007-260004");
            var page = Assert.IsType<CostPage>(phone.VisiblePage);
            // Pickers show dates as yyyy-MM-dd, while list rows use dd/MM/yyyy.
            Session.Shows(screen, "Label itemName: 007-260004", "DatePicker dateDepense: " + Day(35, "yyyy-MM-dd"),
                "Picker category: Frais de déplacement (of Frais de déplacement)", "Picker subCategory: Parking (of Parking)",
                "Picker country: Suisse (of Suisse)", "Entry totalttc: \"" + 45.00m + "\"",
                "Editor edtCommentaire: \"Parking à Genève (montant converti en euros)\"");

            double Width() => phone.OnUi(() => page.FindByName<Xamarin.Forms.Image>("thumbnail").WidthRequest);
            // The first tap hides the cost's fields and widens the photo to 700, and the second
            // tap brings the fields back at 220.
            Assert.DoesNotContain("itemName", phone.Run("tap thumbnail"));
            Assert.Equal(700, Width());
            Assert.Contains("Label itemName: 007-260004", phone.Run("tap thumbnail"));
            Assert.Equal(220, Width());

            Assert.Contains("== ListCostPage", phone.Run("back"));

            // no server: the cost page says it could not load, and the loading goes
            server.Dispose();
            // The list loaded before the server stopped can still be tapped; the test asks for the
            // failure text and the loading indicator switched off, not an unhandled exception.
            screen = phone.Run("row listCosts 007-260003");
            Session.Shows(screen, T("LBL_FAILLOADDATA").Trim(), "* loading off");
            Assert.DoesNotContain("APP EXCEPTION", screen);
        }

        [Fact]
        public void DeleteAsksCancelKeepsOkDeletesAndAFailureIsShownOnTheCost()
        {
            var phone = Session.SignIn(phones, "jdupont");
            Session.Menu(phone, "MENU_CHARGE");
            phone.Run("row listCosts 007-260003");
            // Each tap on the delete text opens a confirm dialog, and the screen returned shows
            // it.
            string Delete() => phone.Run("tap " + T("COSTPAGE_DELETE"));
            Assert.Contains($"DIALOG confirm \"{T("BTN_WARNING")}\": {T("COSTPAGE_LBLDELETE")} [{T("BTN_CONFIRM")}] [{T("BTN_CANCEL")}]", Delete());
            phone.Run("cancel");
            Assert.IsType<CostPage>(phone.VisiblePage);
            // The server still lists the cost after cancel, so cancelling sends nothing.
            Assert.Contains("007-260003", Session.Get(server, "/cost/charges?idWorker=7"));

            Delete();
            // Answering ok to the confirm deletes: the success alert follows and the server no
            // longer lists the cost; the next ok returns to a list of three.
            Assert.Contains($"DIALOG alert \"{T("BTN_SUCCESS")}\": {T("COSTPAGE_LBLDELETESUCCESS")}", phone.Run("ok"));
            Assert.DoesNotContain("007-260003", Session.Get(server, "/cost/charges?idWorker=7"));
            var screen = phone.Run("ok");
            Assert.IsType<ListCostPage>(phone.VisiblePage);
            Assert.Contains("ListView listCosts: 3 rows", screen);
            Assert.DoesNotContain("007-260003", screen);

            // a cost the back office deleted meanwhile, then no server: the reason shows, the cost stays
            phone.Run("row listCosts 007-260004");
            // The back office removes the cost while its page is open, so the phone's delete gets
            // the server's refusal text; with the server stopped afterwards, the network failure
            // text shows instead, and the page stays either way.
            Session.Post(server, "/cost/delete", "{\"index\":\"007-260004\"}");
            Delete();
            Assert.Contains($"DIALOG alert \"{T("LBL_ERROR")}\": Aucune dépense ne porte la référence 007-260004. [{T("BTN_ACCEPT")}]", phone.Run("ok"));
            phone.Run("ok");
            server.Dispose();
            Delete();
            Assert.Contains($"DIALOG alert \"{T("LBL_ERROR")}\": {T("LOGIN_NETWORK_FAIL")}", phone.Run("ok"));
            phone.Run("ok");
            Assert.IsType<CostPage>(phone.VisiblePage);
        }

        [Fact]
        public void AddReadsTheReceiptPhotoPrefillsTheFormAndPostsTheChargeWithItsVat()
        {
            var phone = Editing(out var receipt, open: false);
            // With the camera off, the add button gives the no-camera alert; with it on and no
            // photo taken, the tap shows no loading and the list stays.
            phone.Run("camera off");
            Assert.Contains($"DIALOG alert \"{T("LBL_ERROR")}\": {T("LISTCOSTPAGE_NOCAMERA")}", phone.Run("tap btnAddCost"));
            phone.Run("ok");
            phone.Run("camera on");
            phone.Run("photo none");
            Assert.DoesNotContain("loading", phone.Run("tap btnAddCost"));
            Assert.IsType<ListCostPage>(phone.VisiblePage);

            phone.Run("photo " + receipt);
            var screen = phone.Run("tap btnAddCost");
            Assert.IsType<EditCostPage>(phone.VisiblePage);
            // 23.40 formatted as 0.00 uses the current culture's separator, so the receipt's 23,40
            // must show in that form; the receipt's 12:34 becomes the hour.
            Session.Shows(screen, "Label itemName: " + NewIndex, "totalttc: \"" + 23.40m.ToString("0.00") + "\"",
                "DatePicker dateDepense: " + Day(2, "yyyy-MM-dd"), "TimePicker hourDepense: 12:34",
                "Picker country: France (of France, Espagne, Italie, Suisse, Royaume-Uni)", "Picker category: Frais de déplacement (of");

            phone.Run("pick subCategory Presse et documentation");
            Assert.Contains($"DIALOG alert \"{T("LBL_SUCCESS")}\": {T("EDITCOSTPAGE_SUCCESS")}", Post(phone));
            Assert.Contains($"(image) | {NewIndex} | {Day(2)} | {23.40m:C} | En attente de contrôle", phone.Run("ok"));
            Assert.IsType<ListCostPage>(phone.VisiblePage);

            var charge = Stored(NewIndex);
            Assert.Equal(23.40m, (decimal)charge["Amount"]);
            // The VAT is taken out of a tax-included amount: 23.40 / 1.055 * 0.055 ≈ 1.2199, and
            // both sides are rounded to four places.
            Assert.Equal(Math.Round(23.40m / 1.055m * 0.055m, 4), Math.Round((decimal)charge["VatAmount"], 4)); // 5.5 %
            // The receipt's date and time are joined into one value, two days back at 12:34.
            Assert.Equal(Today.AddDays(-2).AddHours(12).AddMinutes(34), (DateTime)charge["DateCharge"]);
            Assert.Equal((1, 109, 1), ((int)charge["IdCategory"], (int)charge["IdType"], (int)charge["IdCountry"]));
            // The posted picture must be the photo's exact bytes, base64 encoded.
            Assert.Equal(File.ReadAllBytes(receipt), Convert.FromBase64String((string)charge["Picture"]));
            Assert.Equal(JTokenType.Null, charge["Document"].Type);
        }

        [Fact]
        public void WithoutALanguageTheFormLoadsFrenchCategoriesAndAReceiptWithoutADateGivesToday()
        {
            // A phone started without signing in has no stored language, yet the view model must
            // load the company's categories in the server's order and raise no dialog.
            var fresh = phones.Start();
            var categories = fresh.OnUi(() => new EditCostPageViewModel().Categories.Select(c => c.name).ToList());
            Assert.Equal(JArray.Parse(Session.Get(server, "/cost/categories?idCompany=1")).Select(c => (string)c["name"]), categories);
            Assert.DoesNotContain("DIALOG", fresh.Run("screen"));
            fresh.Dispose();

            var phone = Editing(out _);
            var page = Assert.IsType<EditCostPage>(phone.VisiblePage);
            // The OCR result is swapped for one with a blank date, and DisplayData runs on the UI
            // thread; the date picker must fall back to today instead of throwing.
            phone.OnUi(() => { page.ocrData = new OcrData { Total = "23,40", Date = "", Time = "12:34" }; page.DisplayData(); });
            var screen = phone.Run("screen");
            Assert.DoesNotContain("APP EXCEPTION", screen);
            Assert.Contains("DatePicker dateDepense: " + Day(0, "yyyy-MM-dd"), screen);
        }

        [Fact]
        public void CountrySubcategoryAndColleaguesShapeTheFormAndThePostCarriesThem()
        {
            var phone = Editing(out _);
            // A foreign country sets its currency and leaves the converted amount empty to fill
            // in.
            Session.Shows(phone.Run("pick country Suisse"), "Entry actualCurrency: \"CHF\"", "ttcconvertit: \"\"");
            var screen = phone.Run("pick subCategory Hôtel");
            // The nights field appears only for the hotel subcategory, and the document button
            // does not.
            Assert.Contains("Entry nbNight: \"\" (placeholder " + T("EDITCOSTPAGE_LBLNIGHT") + ")", screen);
            Assert.DoesNotContain("btnPdf", screen);
            screen = phone.Run("pick subCategory Entretien auto véhicule société");
            Assert.DoesNotContain("nbNight", screen);
            // This subcategory drops the nights field and shows the document button and the
            // VAT-only box instead.
            Session.Shows(screen, "Button btnPdf: [" + T("COSTPAGE_BTNINSERTDOC") + "]", "CheckBox onlygetvat: [ ]");

            var document = Path.Combine(folder, "facture.pdf");
            File.WriteAllText(document, "%PDF-1.4 facture du garage");
            // The document is queued before the tap on btnPdf, which takes it.
            phone.Run("file " + document);
            Assert.Contains("Label lblPdf: facture.pdf", phone.Run("tap btnPdf"));
            phone.Run("check onlygetvat");

            // Three typed letters narrow the colleague list to two rows, and choosing one writes
            // the colleague text into the comment.
            screen = phone.Run("type tbxWorkerSearch mar");
            Assert.Contains("ListView listWorker: 2 rows", screen);
            Assert.DoesNotContain("Bernard", screen);
            Assert.Contains("Editor edtCommentaire: \"" + T("EDITCOSTPAGE_WORKERWITH") + "M. Laure\"", phone.Run("row listWorker Martin"));

            // The converted amount is typed in the French form; posting then asks to confirm the
            // VAT amount and then the colleague, and only after that reports success, each dialog
            // answered with ok.
            phone.Run("type ttcconvertit 21,50");
            Assert.Contains(T("EDITCOSTPAGE_CONFIRMAMOUNTVAT"), Post(phone));
            Assert.Contains(T("EDITCOSTPAGE_CONFIRMWORKER"), phone.Run("ok"));
            Assert.Contains(T("EDITCOSTPAGE_SUCCESS"), phone.Run("ok"));
            Assert.Contains(NewIndex, phone.Run("ok"));

            var charge = Stored(NewIndex);
            Assert.Equal(21.50m, (decimal)charge["Amount"]);
            // The converted amount is stored, not the receipt's 23.40, and 20 % is included: 21.50
            // / 1.2 * 0.2 ≈ 3.5833.
            Assert.Equal(Math.Round(21.50m / 1.2m * 0.2m, 4), Math.Round((decimal)charge["VatAmount"], 4));
            // One chosen colleague gives two workers on the charge.
            Assert.Equal((108, 4, 2, true), ((int)charge["IdType"], (int)charge["IdCountry"], (int)charge["NbWorker"], (bool)charge["OnlyGetVat"]));
            Assert.Equal(T("EDITCOSTPAGE_WORKERWITH") + "M. Laure", (string)charge["Description"]);
            Assert.Equal(File.ReadAllBytes(document), Convert.FromBase64String((string)charge["Document"]));
        }

        [Fact]
        public void PostingChecksDateFieldsConvertedAmountAndNightsAndReportsANetworkFailure()
        {
            var phone = Editing(out _);
            // A confirm is answered with cancel, so posting stops there and the form stays for the
            // next change.
            void Refused(string key, string answer = "ok") { Assert.Contains(T(key), Post(phone)); phone.Run(answer); }
            // Nothing is picked yet, so the form is incomplete.
            Refused("EDITCOSTPAGE_ERRINCOMPLETE");
            phone.Run("pick subCategory Hôtel");
            // Tomorrow is refused outright, while 91 days back only asks for confirmation.
            phone.Run("date dateDepense " + Day(-1, "yyyy-MM-dd"));
            Refused("EDITCOSTPAGE_ERRDATE");
            phone.Run("date dateDepense " + Day(91, "yyyy-MM-dd"));
            Refused("EDITCOSTPAGE_CONFIRMOLDDATE", "cancel");
            phone.Run("date dateDepense " + Day(2, "yyyy-MM-dd"));
            // A country with another currency makes the converted amount required; the subcategory
            // is picked again after the country change.
            phone.Run("pick country Royaume-Uni");
            phone.Run("pick subCategory Hôtel");
            Refused("EDITCOSTPAGE_ERRTTCCONVERTED");
            phone.Run("type ttcconvertit 30");
            Refused("EDITCOSTPAGE_ERROVERNIGHT");
            // The server's count is still 4, so none of the refused posts reached it.
            Assert.Equal("4", Session.Get(server, "/cost/index?idWorker=7"));

            phone.Run("type nbNight 2");
            phone.Run("date dateDepense " + Day(91, "yyyy-MM-dd"));
            // With nights filled, only the old-date confirm remains; answering ok to it reaches
            // the stopped server, the network failure shows, and the edit page stays.
            server.Dispose();
            Assert.Contains(T("EDITCOSTPAGE_CONFIRMOLDDATE"), Post(phone));
            Assert.Contains($"DIALOG alert \"{T("LBL_ERROR")}\": {T("LOGIN_NETWORK_FAIL")}", phone.Run("ok"));
            phone.Run("ok");
            Assert.IsType<EditCostPage>(phone.VisiblePage);
        }

        [Fact]
        public void ADocumentOfTenBytesOrLessIsLeftOutAndTheChargeIsStillPosted()
        {
            var phone = Editing(out _);
            phone.Run("pick subCategory Bris de glace");
            var tiny = Path.Combine(folder, "vide.pdf");
            // Four zero bytes are at or under the ten-byte limit, so the document is left out and
            // Document is stored as null.
            File.WriteAllBytes(tiny, new byte[4]);
            phone.Run("file " + tiny);
            phone.Run("tap btnPdf");
            Assert.Contains(T("EDITCOSTPAGE_SUCCESS"), Post(phone));
            Assert.Contains(NewIndex, phone.Run("ok"));
            Assert.Equal(JTokenType.Null, Stored(NewIndex)["Document"].Type);
        }

        [Fact]
        public void CompressImageTurnsAnyPictureIntoAQuality20Jpeg()
        {
            // Empty input gives null rather than an image.
            Assert.Null(ListCostPage.CompressImage(new byte[0]));
            foreach (var format in new[] { ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Gif, ImageFormat.Jpeg })
            {
                var stream = new MemoryStream();
                // A solid 64 by 48 bitmap saved in each format gives the same picture under four
                // encodings.
                using (var bitmap = new Bitmap(64, 48))
                {
                    using (var g = Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.SteelBlue);
                    bitmap.Save(stream, format);
                }
                var output = ListCostPage.CompressImage(stream.ToArray());
                // Whatever the input format, the output must decode as a JPEG of the same size.
                using (var image = System.Drawing.Image.FromStream(new MemoryStream(output)))
                    Assert.Equal((ImageFormat.Jpeg.Guid, 64, 48), (image.RawFormat.Guid, image.Width, image.Height));
                // the first luminance quantizer value (8 or 16 bits): 16 at quality 50, times 50/quality below
                int dqt = output.AsSpan().IndexOf(new byte[] { 0xFF, 0xDB });
                // After FF DB come two length bytes, then a byte whose high nibble is the
                // precision: 0 means one byte at +5 and 1 means two big-endian bytes at +5 and +6;
                // expected 16 * 50 / 20 = 40.
                Assert.Equal(16 * 50 / 20, output[dqt + 4] >> 4 == 0 ? output[dqt + 5] : output[dqt + 5] << 8 | output[dqt + 6]);
            }
        }
    }

    /// <summary>Sign-in through the login page with a stored language, the side menu, screen checks,
    /// and plain requests to the company server (as the back office would make).</summary>
    static class Session
    {
        /// <summary>
        /// One client serves every back office request of the tests, since HttpClient is built to
        /// be reused.
        /// </summary>
        static readonly HttpClient http = new HttpClient();

        public static Phone SignIn(PhoneFixture phones, string login, string language = "FR")
        {
            // The language is passed to sign-in as given but lower-cased for text lookups, so FR
            // becomes fr.
            string lang = language.ToLowerInvariant();
            var phone = phones.SignIn(login, language);
            var screen = phone.Screen();
            // from the 10th to the 17th, a stale odometer reading opens the odometer page with a notice
            if (screen.Contains(PhoneFixture.Text(lang, "LOGIN_CAR_MILEAGE_TODO"))) phone.Run("ok");
            // Sign-in counts as done once the app holds idWorker in its properties, read on the UI
            // thread; on failure the screen is the message.
            Assert.True(phone.OnUi(() => phone.App.Properties.ContainsKey("idWorker")), screen);
            return phone;
        }

        public static string Menu(Phone phone, string key, string lang = "fr")
        {
            phone.Run("menu");
            // Opens the side menu and taps the row whose text is that key in the given language,
            // returning the screen that follows.
            return phone.Run("row ListViewMenu " + PhoneFixture.Text(lang, key));
        }

        public static void Shows(string screen, params string[] parts)
        {
            // Each part must appear somewhere on the screen, in any order.
            foreach (var part in parts) Assert.Contains(part, screen);
        }

        /// <summary>
        /// Blocks on the call to keep the tests synchronous; GetStringAsync throws on a status
        /// other than success.
        /// </summary>
        public static string Get(ServerFixture server, string path) =>
            http.GetStringAsync(server.Server.BaseUrl + path).GetAwaiter().GetResult();

        /// <summary>
        /// Unlike Get, the status is not checked, and the body is returned whatever the answer.
        /// </summary>
        public static string Post(ServerFixture server, string path, string json) =>
            http.PostAsync(server.Server.BaseUrl + path, new StringContent(json, Encoding.UTF8, "application/json"))
                .GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
    }
}
