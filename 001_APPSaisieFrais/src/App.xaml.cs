/*
 * Registers MockDataStore with DependencyService, restores the UI language saved in application
 * properties (falling back to "FR"), broadcasts it as a CultureChangedMessage, then shows
 * MainPage; the lifecycle hooks do nothing.
 */
using APPSaisieFrais.Services;
using APPSaisieFrais.Views.Menu;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null unless a saved "language" property exists; the "FR" fallback is sent but not
        /// stored here.
        /// </summary>
        public static string CurrentLanguage = null;
        public App()
        {
            InitializeComponent();

            DependencyService.Register<MockDataStore>();

            if(Application.Current.Properties.ContainsKey("language"))
            {
                CurrentLanguage = Application.Current.Properties["language"].ToString();
                // Uses an empty message key, so subscribers must register with that same key and
                // an object sender type.
                MessagingCenter.Send<object, Localization.CultureChangedMessage>(this, string.Empty, new Localization.CultureChangedMessage(CurrentLanguage));
            }
            else
            {
                MessagingCenter.Send<object, Localization.CultureChangedMessage>(this, String.Empty, new Localization.CultureChangedMessage("FR"));
            }
            
            MainPage = new MainPage();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
