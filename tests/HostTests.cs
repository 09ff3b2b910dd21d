// Tests of the start (issue "Start"): the app starts on the phone, remembers its language between
// launches, refuses to connect without a language, and its item store works.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using APPSaisieFrais.Models;
using APPSaisieFrais.Services;
using APPSaisieFrais.Views.Login;
using APPSaisieFrais.Views.Menu;
using Xamarin.Forms;
using Xunit;

namespace APPSaisieFrais.Tests
{
    public sealed class HostTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so every test gets its own
        /// PhoneFixture and its own properties file, both disposed through Dispose when the test
        /// ends.
        /// </summary>
        readonly PhoneFixture phones = new PhoneFixture();

        public void Dispose() => phones.Dispose();

        /// <summary>
        /// Returns the text of each visible Button anywhere under the page, in the order
        /// Descendants walks. A page with no logical children returns an empty array at once. The
        /// tests call it inside OnUi because it reads Xamarin elements.
        /// </summary>
        static string[] ButtonTexts(Page page) =>
            ((IElementController)page).LogicalChildren.Count == 0 ? new string[0]
            : Descendants(page).OfType<Button>().Where(b => b.IsVisible).Select(b => b.Text).ToArray();

        /// <summary>
        /// Returns the element first and then, recursively, every logical child's subtree in
        /// pre-order, so the root itself is part of the result.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(e.LogicalChildren.SelectMany(Descendants));

        [Fact]
        public void StartsOnTheLoginPageInsideTheMenuWithGesturesOffAndThreeLanguages()
        {
            // No stored dictionary is given, so this launch finds no language in the phone's
            // storage.
            var phone = phones.Start();

            Assert.IsType<LoginPage>(phone.VisiblePage);
            // Element state is read inside OnUi, on the app's UI thread.
            phone.OnUi(() =>
            {
                var main = Assert.IsType<MainPage>(phone.App.MainPage);
                Assert.False(main.IsGestureEnabled);
                Assert.False(main.IsPresented);
                // The login page is the current page of the NavigationPage that forms the menu's
                // Detail.
                Assert.IsType<LoginPage>(Assert.IsType<NavigationPage>(main.Detail).CurrentPage);
            });
            var screen = phone.Screen();
            Assert.Contains("ListView langList: 3 rows", screen);
            // Each language row appears in the screen text right after a closing bracket, the one
            // that ends the row index.
            foreach (var language in new[] { "Français", "Espagnol", "Italien" })
                Assert.Contains("] " + language, screen);
            Assert.Contains("gestures off", screen);
            // With gestures off, the "menu" command answers with an error text.
            Assert.StartsWith("error:", phone.Run("menu"));
        }

        [Fact]
        public void ChosenLanguageIsStoredAndTheNextLaunchSpeaksIt()
        {
            var phone = phones.Start();
            var screen = phone.Run("row langList Espagnol");
            Assert.Contains("waiting: ok", screen);
            // Confirming the dialog stores the code "ES" under the "language" key.
            phone.Run("ok");
            Assert.Equal("ES", phone.OnUi(() => phone.App.Properties["language"]));
            // The properties file stays in the fixture's folder after this phone is disposed, so
            // the next Start without a dictionary reads what this launch stored.
            phone.Dispose();

            var next = phones.Start();
            Assert.Equal("ES", App.CurrentLanguage);
            var login = Assert.IsType<LoginPage>(next.VisiblePage);
            Assert.Contains(PhoneFixture.Text("es", "LOGIN_CONNECTION"), next.OnUi(() => ButtonTexts(login)));
            // Checking that the French text is absent shows the buttons did not stay in the
            // default language.
            Assert.DoesNotContain(PhoneFixture.Text("fr", "LOGIN_CONNECTION"), next.OnUi(() => ButtonTexts(login)));
            screen = next.Screen();
            // Once a language is known, the language list is not shown.
            Assert.DoesNotContain("langList", screen);
            Assert.Contains("[" + PhoneFixture.Text("es", "LOGIN_CONNECTION") + "]", screen);
        }

        [Fact]
        public void ConnectingWithoutALanguageWarnsAndSendsNothing()
        {
            // Port 0 lets the system pick a free port; the listener only records whether the app
            // tried to connect.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var before = Environment.GetEnvironmentVariable("SAISIEFRAIS_SERVER_URL");
            Environment.SetEnvironmentVariable("SAISIEFRAIS_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            try
            {
                var phone = phones.Start();
                phone.Run("type tbxId jdupont");
                phone.Run("type tbxMDP secret");
                // With no language stored, the button texts are the French ones.
                var screen = phone.Run("tap " + PhoneFixture.Text("fr", "LOGIN_CONNECTION"));

                Assert.Contains(PhoneFixture.Text("fr", "LOGIN_LANGUAGE_SELECTED_ERR"), screen);
                Assert.Contains("waiting: ok", screen);
                // No loading indicator appears, so the language check comes before any request.
                Assert.DoesNotContain("loading", screen);
                phone.Run("ok");
                // Pending is false, so no connection reached the listener.
                Assert.False(server.Pending());
                Assert.IsType<LoginPage>(phone.VisiblePage);
                Assert.False(phone.OnUi(() => phone.App.Properties.ContainsKey("login")));
            }
            finally
            {
                // Restoring the variable in finally keeps later tests, which share the process
                // environment, away from this listener.
                Environment.SetEnvironmentVariable("SAISIEFRAIS_SERVER_URL", before);
                server.Stop();
            }
        }

        [Fact]
        public async Task TheRegisteredItemStoreAddsUpdatesDeletesAndGets()
        {
            var phone = phones.Start();
            var store = phone.OnUi(() => DependencyService.Get<IDataStore<Item>>());
            Assert.NotNull(store);

            // A fresh Guid keeps the test's item apart from any item the store already holds.
            var id = Guid.NewGuid().ToString();
            Assert.True(await store.AddItemAsync(new Item { Id = id, Text = "Taxi", Description = "gare" }));
            Assert.Equal("Taxi", (await store.GetItemAsync(id)).Text);

            Assert.True(await store.UpdateItemAsync(new Item { Id = id, Text = "Train", Description = "gare" }));
            Assert.Equal("Train", (await store.GetItemAsync(id)).Text);
            // After the update exactly one item has this id, so the update replaced the item and
            // did not add a second one.
            Assert.Single(await store.GetItemsAsync(), i => i.Id == id);

            Assert.True(await store.DeleteItemAsync(id));
            // Once deleted, the item is looked up as null, not as an error.
            Assert.Null(await store.GetItemAsync(id));
            Assert.DoesNotContain(await store.GetItemsAsync(), i => i.Id == id);
        }
    }
}
