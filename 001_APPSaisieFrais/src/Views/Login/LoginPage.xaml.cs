/*
 * Signs a worker in and sends them to the next page. On appearing, the page hides the language
 * picker once a language is set. The connect handler needs a language and both fields, calls the
 * user-connect service, and reads the reply by its leading character: "$" for a network failure,
 * "#" or "$" in the message for a server error, and a message containing "version" for an outdated
 * app. On success it saves worker data to application properties and the password to secure
 * storage. The constructor reads these saved values back through MemorizeLogin to prefill the
 * fields.
 */
using System;
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Resx;
using APPSaisieFrais.Services;
using LIBSaisieFrais.Models;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Xamarin.Essentials;
using APPSaisieFrais.ViewModels;
using APPSaisieFrais.Views.Home;

namespace APPSaisieFrais.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Guards against re-entry while a connection attempt is running. It is set before the
        /// first await and cleared on each early return.
        /// </summary>
        private bool busy = false;
        private HomePageViewModel viewModel;

        public LoginPage()
        {
            InitializeComponent();
            // Runs before the binding context is set. It writes only to the entry fields, so it
            // does not need the view model.
            MemorizeLogin();
            BindingContext = viewModel = new HomePageViewModel();
            AppVersion.Text = "v" + AppResources.APP_VERSION;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Once a language has been picked, in this session or earlier, the picker and its
            // label are hidden, so it can be chosen only once.
            if (!String.IsNullOrEmpty(App.CurrentLanguage))
            {
                langList.IsVisible = false;
                lblLangList.IsVisible = false;
            }
        }


        //---------------------------------------------------------CONNEXION-------------------------------------------------

        private async void ButtonConnect_Clicked(object sender, EventArgs e)
        {

            // The alert text comes from the view model's resources, so a language must be chosen
            // before any connection attempt.
            if (String.IsNullOrEmpty(App.CurrentLanguage))
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_LANGUAGE_SELECTED_ERR"], viewModel.Resources["BTN_INFORMATIONS"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            if (this.busy)
            {
                return;
            }
            this.busy = true;

            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);

            Connect retour;
            string login = tbxId.Text;
			string pwd = tbxMDP.Text;

            if (String.IsNullOrEmpty(login) || String.IsNullOrEmpty(pwd))
            {
                await DisplayAlert(viewModel.Resources["LOGIN_CONNECTIONLABEL"], viewModel.Resources["LOGIN_FAIL"], viewModel.Resources["BTN_ACCEPT"]);
                UserDialogs.Instance.HideLoading();
                this.busy = false;
                return;
            }

            string response = await WebDataServices.Instance.UserConnect(login, pwd);

            // A leading "$" on the raw reply means the service call itself failed, so it is
            // reported as a network error without being parsed as JSON.
            if (response.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_NETWORK_FAIL"], viewModel.Resources["LBL_ERROR"], viewModel.Resources["BTN_ACCEPT"]);
                this.busy = false;
                return;
            }

            retour = JsonConvert.DeserializeObject<Connect>(response);

			// Quotes are stripped first so that the prefix and keyword checks below see the bare
			// text.
			retour.message = retour.message.Replace("\"", "");

			if (retour.message.StartsWith("#") || retour.message.StartsWith("$"))
			{
				UserDialogs.Instance.HideLoading();
				// Server errors are shown as sent, with any "#" removed, for example "#Unknown
				// user" is shown as "Unknown user".
				await UserDialogs.Instance.AlertAsync(retour.message.Replace("#", ""), viewModel.Resources["LBL_ERROR"]);
				this.busy = false;
				return;
			}

            if (retour.message.Contains("version"))
            {
				// Expects a comma-separated message with the required version second, for example
				// "version,2.3" gives "2.3".
				string version = retour.message.Split(',')[1];

                UserDialogs.Instance.HideLoading();
                // ConfirmAsync returns false when the second button is chosen, so only that choice
                // opens the store page.
                if (!await UserDialogs.Instance.ConfirmAsync(String.Format(viewModel.Resources["LBL_BAD_VERSION"],version), viewModel.Resources["LBL_ERROR"], "OK", "PlayStore"))
                {
					var uri = "https://play.google.com/store/apps/details?id=com.eltaria.myspace";
					if (await Launcher.CanOpenAsync(uri))
					{
						await Launcher.OpenAsync(uri);
					}
                }

				this.busy = false;
				return;
			}



			((APPSaisieFrais.Views.Menu.MainPage)Application.Current.MainPage).IsGestureEnabled = true;

            //Sauvegarde propriétés applicatives
            Application.Current.Properties["idWorker"] = retour.idWorker;
			Application.Current.Properties["login"] = login;
			// The password is removed from plain application properties and kept only in secure
			// storage.
			Application.Current.Properties.Remove("pwd");
			await SecureStorage.SetAsync("pwd", pwd);
            Application.Current.Properties["name"] = retour.name + " " + retour.firstname;
            Application.Current.Properties["workerType"] = retour.idEnumWorkerType;
            Application.Current.Properties["idCompany"] = retour.idCompany;

            if (retour.registration != null)
            {
                Application.Current.Properties["registration"] = retour.registration;
            }
            else
            {
                // An empty string is stored when there is no registration, so later reads of the
                // key always find a value.
                Application.Current.Properties["registration"] = "";
            }

            Application.Current.Properties["lastEditKm"] = retour.lastCarsKm;
            Application.Current.Properties["mileage"] = retour.mileage;

            // Persists the properties so that MemorizeLogin can prefill the login on the next
            // launch.
            await Application.Current.SavePropertiesAsync();

            UserDialogs.Instance.HideLoading();

            Page myPage;
            if (!String.IsNullOrEmpty(retour.registration))
            {

                // Only workers with a registered car are checked, and only from the 10th to the
                // 17th of the month inclusive. For example, on 12 March with a last mileage entry
                // in February, the worker is sent to the mileage page.
                if (DateTime.Today.Day >= 10 && DateTime.Today.Day <= 17)
                {
                    if (retour.lastCarsKm.Month != DateTime.Today.Month || retour.lastCarsKm.Year != DateTime.Today.Year)
                    {
                        EditKmPage editKmPage = new EditKmPage();
                        await Navigation.PushAsync(editKmPage);
                        // The login page is removed so that going back from the mileage page does
                        // not return to it.
                        Navigation.RemovePage(this);
                        UserDialogs.Instance.Alert(viewModel.Resources["LOGIN_CAR_MILEAGE_TODO"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_ACCEPT"]);
                        return;
                    }
                }
            }

            //Navigation
            myPage = new APPSaisieFrais.Views.Menu.HomePage();
            await Navigation.PushAsync(myPage);
            // After the push, the second-to-last page in the stack is the login page, which is
            // removed here.
            Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

            this.busy = false;
        }

        private async void btnMdpPerdu_Clicked(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(tbxId.Text))
            {
                UserDialogs.Instance.Alert(viewModel.Resources["LOGIN_FORGOTPWD_MISSUSER"], viewModel.Resources["BTN_WARNING"], null);
                return;
            }

            var config = new ConfirmConfig().SetMessage(viewModel.Resources["LOGIN_CONFIRM_PWDFORGOT"]).SetTitle(viewModel.Resources["BTN_WARNING"]).SetOkText(viewModel.Resources["BTN_CONFIRM"]).SetCancelText(viewModel.Resources["BTN_CANCEL"]); // set message and title

            if (!(await UserDialogs.Instance.ConfirmAsync(config)))
            {
                return;
            }

            // The reply uses the same prefixes: "$" for a network failure and "#" for a server
            // message whose "#" is stripped before display.
            string retour = await WebServices.postForgotPass(tbxId.Text);

            if (retour.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_NETWORK_FAIL"], viewModel.Resources["LBL_ERROR"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            if (retour.StartsWith("#"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(retour.Replace("#", ""), viewModel.Resources["BTN_INFO"]);
            }
            else
            {
                UserDialogs.Instance.Alert(retour, viewModel.Resources["BTN_INFO"], null);
            }
        }

        private void MemorizeLogin()
        {
            if (Application.Current.Properties.ContainsKey("login"))
            {
                tbxId.Text = Application.Current.Properties["login"].ToString();
                // Blocks until the secure-storage read completes, because the constructor cannot
                // await.
                tbxMDP.Text = SecureStorage.GetAsync("pwd").GetAwaiter().GetResult();
            }
        }

        private async void langList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Unrecognised items fall back to French, the same as "Français".
            switch (e.SelectedItem as string)
            {
                case "Français":
                    App.CurrentLanguage = "FR";
                    break;
                case "Espagnol":
                    App.CurrentLanguage = "ES";
                    break;
                case "Italien":
                    App.CurrentLanguage = "IT";
                    break;
                default:
                    App.CurrentLanguage = "FR";
                    break;
            }

            // The language is set in the properties here but not saved. Saving happens at the next
            // SavePropertiesAsync call in the connect handler.
            Application.Current.Properties["language"] = App.CurrentLanguage;

            await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_CONFIRM_LANGUAGE"], viewModel.Resources["BTN_INFO"], viewModel.Resources["BTN_ACCEPT"]);

        }
    }
}
