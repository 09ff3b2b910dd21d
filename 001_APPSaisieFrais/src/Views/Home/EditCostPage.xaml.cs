/*
 * Lets a worker enter one expense from a receipt and post it to the server. The constructor shows
 * an optional photo and hides the currency, category, document and VAT-only controls. DisplayData
 * fills the form from the OcrData property and sets defaults for the date, time, item number,
 * country and category. The picker and text handlers reveal controls as the country and
 * subcategory are chosen, keep decimal separators in the current culture, and track selected
 * colleagues. AddCost_Clicked checks the input, builds a PostCharges with its VAT, adds the photo
 * and picked-document bytes, posts it and opens the list page on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;


using Acr.UserDialogs;

using APPSaisieFrais.Enums;
using APPSaisieFrais.Helpers;
using APPSaisieFrais.Services;
using APPSaisieFrais.ViewModels;

using LIBSaisieFrais.Models;

using Plugin.Media.Abstractions; 

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCostPage : ContentPage
    {
        /// <summary>
        /// Recognised receipt data read by DisplayData, which dereferences it without a null check,
        /// so it must be assigned before that call.
        /// </summary>
        public OcrData ocrData { get; set; }
        private EditCostPageViewModel viewModel;
        /// <summary>
        /// Photo given to the constructor, or null when there is none. Only its Path is kept, and
        /// the bytes are read from that path at submit time.
        /// </summary>
        private MediaFile file;
        /// <summary>
        /// Document chosen in btnPdf_Clicked. It stays null until a file is picked, and each later
        /// pick replaces it.
        /// </summary>
        private FileResult pdfFile;


        /// <summary>
        /// Setup runs between ShowLoading and HideLoading. The controls hidden here are shown later
        /// by the country and subcategory selection handlers.
        /// </summary>
        public EditCostPage(ListCostPage lcp, MediaFile file = null)
        {
            UserDialogs.Instance.ShowLoading();
            InitializeComponent();
            BindingContext = viewModel = new EditCostPageViewModel();
            this.file = file;

            if (file != null)
            {
                thumbnail.Source = file.Path;
            }

            ttcconvertit.IsVisible = false;
            lblTtcConverti.IsVisible = false;
            category.IsVisible = false;
            subCategory.IsVisible = false;
            actualCurrencyConvert.IsVisible = false;
            btnPdf.IsVisible = false;
            lblPdf.IsVisible = false;
            onlygetvat.IsVisible = false;
            lblonlygetvat.IsVisible = false;
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so the item number and category are
        /// only set after the index request returns. Workers are loaded through the view model
        /// command first.
        /// </summary>
        public async void DisplayData()
        {
            viewModel.LoadLowWorkerCommand.Execute(null);
            totalttc.Text = ocrData.Total;
            // Convert.ToDateTime parses with the current culture and throws FormatException on a
            // date it cannot read.
            if (!string.IsNullOrEmpty(ocrData.Date)) dateDepense.Date = Convert.ToDateTime(ocrData.Date);

            if (string.IsNullOrEmpty(ocrData.Time))
            {
                hourDepense.Time = DateTime.Now.TimeOfDay;
            }
            else
            {
                // TimeSpan.Parse turns text such as "14:35" into 14 h 35 min and throws on
                // malformed text.
                hourDepense.Time = TimeSpan.Parse(ocrData.Time);
            }

            // A missing OCR date falls back to today.
            if (string.IsNullOrEmpty(ocrData.Date)) dateDepense.Date = DateTime.Now;

            // The unboxing cast only works if the stored idWorker property is a boxed long; any
            // other type throws InvalidCastException.
            long idWorker = (long)Xamarin.Forms.Application.Current.Properties["idWorker"];
            // The server returns the worker's current charge index, and -1 is taken to mean no
            // charge exists yet, so numbering starts at 1.
            int nbCharge = await WebDataServices.Instance.GetAsync<int>("/cost/index?idWorker=" + idWorker);
            if (nbCharge == -1)
            {
                nbCharge = 1;
            }
            else
            {
                nbCharge = nbCharge + 1;
            }
            // Example: idWorker 7 with a returned index of 41 gives "007-", then the two-digit
            // year, then "0042".
            itemName.Text = idWorker.ToString().PadLeft(3, '0') + "-" + DateTime.Now.ToString("yy") + nbCharge.ToString().PadLeft(4, '0');

            // The country is only preselected when countries are loaded; if no name matches,
            // FirstOrDefault gives null and the picker stays empty.
            if(viewModel.LowCountries.Count > 0)
            {
                string selectedCountry = SelectCountry.SelectCountryByCompany();
                country.SelectedItem = viewModel.LowCountries.FirstOrDefault(a => a.name == selectedCountry);
            }

            // The stored workerType is parsed as an int and mapped to a category id: RI and
            // MANAGEMENT give 1, COMMERCIAL gives 2, and DIRECTEUR or any other type gives 5. If
            // no category has that id, nothing is selected.
            switch ((EnumWorkerType)int.Parse(Xamarin.Forms.Application.Current.Properties["workerType"].ToString()))
            {
                case EnumWorkerType.RI:
                    category.SelectedItem = viewModel.Categories.FirstOrDefault(a => a.IdEnumChargeCategory == 1);
                    break;
                case EnumWorkerType.COMMERCIAL:
                    category.SelectedItem = viewModel.Categories.FirstOrDefault(a => a.IdEnumChargeCategory == 2);
                    break;
                case EnumWorkerType.DIRECTEUR:
                    category.SelectedItem = viewModel.Categories.FirstOrDefault(a => a.IdEnumChargeCategory == 5);
                    break;
                case EnumWorkerType.MANAGEMENT:
                    category.SelectedItem = viewModel.Categories.FirstOrDefault(a => a.IdEnumChargeCategory == 1);
                    break;
                default:
                    category.SelectedItem = viewModel.Categories.FirstOrDefault(a => a.IdEnumChargeCategory == 5);
                    break;
            }
            
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returning true stops the default back navigation. A new ListCostPage is pushed without
        /// animation instead, so this page stays on the stack below it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            ListCostPage lcp = new ListCostPage();
            this.Navigation.PushAsync(lcp, false);
            return true;
        }

        /// <summary>
        /// Only shows the stored photo path. Nothing happens when there is no photo.
        /// </summary>
        async void AddPicture_Clicked(object sender, EventArgs e)
        {
            if (file != null)
            {
                await UserDialogs.Instance.AlertAsync(file.Path, "Location", "OK");
            }
        }
        /// <summary>
        /// The checks run in this order, and each failure alerts and returns before anything is
        /// posted. The loading dialog only opens after the confirmations, so every early return
        /// after it must hide it again.
        /// </summary>
        async void AddCost_Clicked(object sender, EventArgs e)
        {
            // Colleagues ticked in the worker list; any selection needs a confirmation below and
            // raises nbWorker.
            int countWorker = viewModel.LowWorkers.Count(a => a.IsSelected);
            if (edtCommentaire.Text != null && edtCommentaire.Text.Length > 250)
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_MAXLENGTHCOMMENT"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            // A future date is refused. A date more than 90 days back needs confirmation: 91 days
            // asks, while exactly 90 passes without asking.
            if (dateDepense.Date > DateTime.Today)
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERRDATE"]);
                return;
            }
            else if ((DateTime.Today - dateDepense.Date).TotalDays > 90)
            {
                if (!await UserDialogs.Instance.ConfirmAsync(viewModel.Resources["EDITCOSTPAGE_CONFIRMOLDDATE"], viewModel.Resources["BTN_CONFIRM"], viewModel.Resources["BTN_VALID"], viewModel.Resources["BTN_CANCEL"]))
                    return;
            }

            // Category, subcategory, country and the total amount are required.
            if (category.SelectedItem == null || subCategory.SelectedItem == null || country.SelectedItem == null || string.IsNullOrEmpty(totalttc.Text))
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERRINCOMPLETE"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_ACCEPT"]);
                return;
            }
            if (onlygetvat.IsChecked)
            {
                if (!await UserDialogs.Instance.ConfirmAsync(viewModel.Resources["EDITCOSTPAGE_CONFIRMAMOUNTVAT"], viewModel.Resources["BTN_CONFIRM"], viewModel.Resources["BTN_VALID"], viewModel.Resources["BTN_CANCEL"]))
                    return;
            }
            if(countWorker > 0)
            {
                if (!await UserDialogs.Instance.ConfirmAsync(viewModel.Resources["EDITCOSTPAGE_CONFIRMWORKER"], viewModel.Resources["BTN_CONFIRM"], viewModel.Resources["BTN_VALID"], viewModel.Resources["BTN_CANCEL"])) return;
            }


            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);

            PostCharges charge = new PostCharges();
            // Counts the submitting worker plus the selected colleagues, so two colleagues give 3.
            charge.nbWorker = countWorker + 1;
            charge.idWorker = int.Parse(Xamarin.Forms.Application.Current.Properties["idWorker"].ToString());
            Category selectedcat = (Category)category.SelectedItem;
            SubCategory selectedsubcat = (SubCategory)subCategory.SelectedItem;
            charge.idCategory = selectedcat.IdEnumChargeCategory;
            charge.idType = selectedsubcat.IdEnumChargeType;
            LowCountry selectedcountry = (LowCountry)country.SelectedItem;
            // For a non-EUR country the converted amount is required; the loading dialog is
            // already open, so it is hidden before the alert.
            if (selectedcountry.currency != "EUR" && string.IsNullOrEmpty(ttcconvertit.Text))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERRTTCCONVERTED"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_VALID"]);
                return;
            }
            charge.idCountry = selectedcountry.idCountry;

            charge.dateCharge = dateDepense.Date;
            // The picked date has no time part, so adding the picked time gives the full moment of
            // the expense.
            charge.dateCharge = charge.dateCharge.Add(hourDepense.Time);

            // Non-EUR charges are stored in the converted amount, otherwise the total is used.
            // Commas become dots before an invariant parse, so "12,50" gives 12.50, and text that
            // is not a number throws FormatException.
            if (!string.IsNullOrEmpty(ttcconvertit.Text) && selectedcountry.currency != "EUR")
            {
                charge.amount = decimal.Parse(ttcconvertit.Text.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            else
            {
                charge.amount = decimal.Parse(totalttc.Text.Replace(",", "."), CultureInfo.InvariantCulture);
            }

            // The amount includes VAT, so the net amount is amount / (1 + rate) and the VAT is net
            // × rate. Example: rate 0.2 on 120 gives net 100 and VAT 20. The rate is formatted and
            // parsed with the same current culture, so the round trip keeps its value.
            String vatRate = selectedsubcat.Vat.ToString("0.000");
            decimal netAmount = charge.amount / (decimal.Parse(vatRate) + 1.00m);
            charge.VATamount = netAmount * decimal.Parse(vatRate);

            if (string.IsNullOrEmpty(edtCommentaire.Text))
            {
                charge.description = "";
            }
            else
            {
                charge.description = edtCommentaire.Text;
            }

            charge.onlygetvat = onlygetvat.IsChecked;

            // Hotel subcategories, matched by name with or without the accent, need a number of
            // nights; int.Parse throws on text that is not a whole number.
            if (selectedsubcat.Name.Contains("Hôtel") || selectedsubcat.Name.Contains("Hotel"))
            {
                if (string.IsNullOrEmpty(nbNight.Text))
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_ERROVERNIGHT"], viewModel.Resources["BTN_WARNING"], viewModel.Resources["BTN_VALID"]);
                    return;
                }
                charge.overnight = int.Parse(nbNight.Text);
            }

            // Without a photo the charge is posted without a picture.
            FileInfo fi = file == null ? null : new FileInfo(file.Path);
            // The whole photo is read into memory, and FileInfo.Extension gives its extension with
            // the leading dot, such as ".jpg".
            Byte[] picture = file == null ? null : File.ReadAllBytes(file.Path);
            charge.pictureExtension = fi?.Extension;
            
            string response = string.Empty; 
            // The picked document is copied into a byte array, and its extension comes from the
            // picked file name. This also happens when the document controls are hidden again,
            // because hiding them does not clear pdfFile.
            if (pdfFile != null)
            {
                string extension = new FileInfo(pdfFile.FileName).Extension;
                var stream = await pdfFile.OpenReadAsync();
                Byte[] pdfByte;
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    pdfByte = ms.ToArray();
                    ms.Dispose();
                }
                stream.Dispose();
                // Only a document larger than 10 bytes is posted along with the charge; a smaller
                // one is left out and the charge is posted without it.
                if (pdfByte.Length > 10)
                {
                    response = await WebServices.postChargesWithFile(charge, picture, pdfByte, extension);
                }
                else
                {
                    response = await WebServices.postChargesWithFile(charge, picture, null, null);
                }
            }
            else
            {
                response = await WebServices.postChargesWithFile(charge, picture, null, null);
            }


            // The response text decides the outcome: a leading "$" means a network failure, a
            // leading "#" marks a server message that is shown without the "#", and anything else
            // is success.
            if (response.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LOGIN_NETWORK_FAIL"], viewModel.Resources["LBL_ERROR"], viewModel.Resources["LBL_VALID"]);
            }
            else if (response.StartsWith("#") || response.StartsWith("$"))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(response.Replace("#", ""), viewModel.Resources["LBL_ERROR"]);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["EDITCOSTPAGE_SUCCESS"], viewModel.Resources["LBL_SUCCESS"], viewModel.Resources["BTN_VALID"]);
                ListCostPage lcp = new ListCostPage();
                await Navigation.PushAsync(lcp);
                // After pushing the list page, the entry below the top of the stack is this edit
                // page, so removing it means Back does not return to the submitted form.
                Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
            }

        }

        /// <summary>
        /// The subcategories are cleared first, so a null selection returns with an empty list. A
        /// non-EUR country reveals the converted amount and its currency labels.
        /// </summary>
        async void country_SelectedIndexChanged(object sender, EventArgs e)
        {
            viewModel.SubCategories.Clear();
            List<SubCategory> subcat = new List<SubCategory>();
            var selectedCountry = ((Picker)sender).SelectedItem;
            if (selectedCountry == null) return;
            LowCountry lc = (LowCountry)selectedCountry;
            if (lc.currency != "EUR")
            {
                lblTtcConverti.IsVisible = true;
                ttcconvertit.IsVisible = true;
                actualCurrencyConvert.IsVisible = true;
                actualCurrency.Text = lc.currency;
                actualCurrencyConvert.Text = "EUR";
            }

            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);

            try
            {
                // Subcategory language id 1 is used for FR, or no language yet (French is the
                // default). Every other language uses 2.
                long language = ((App.CurrentLanguage ?? "FR").Equals("FR")) ? 1 : 2;
                // If loading fails, the handler hides the loading dialog, alerts, logs and
                // returns, leaving the category pickers hidden.
                subcat = await viewModel.GetSubCategories(language);
                viewModel.SubCategories.ReplaceRange(subcat);
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(viewModel.Resources["LBL_FAILLOADDATA"]);
                Console.Write(ex);
                return;
            }

            // The category pickers only appear after the subcategories have loaded.
            category.IsVisible = true;
            subCategory.IsVisible = true;
            UserDialogs.Instance.HideLoading();
        }

        void subCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Controls are chosen by substrings of the subcategory name in several languages.
            // Hiding the document controls here does not clear pdfFile or the VAT-only checkbox,
            // so earlier choices still reach AddCost_Clicked.
            SubCategory subcat = (SubCategory)((Picker)sender).SelectedItem;
            if (subcat == null) return;

            if (subcat.Name.Contains("Hôtel") || subcat.Name.Contains("Hotel"))
            {
                nbNight.IsVisible = true;
            }
            else
            {
                nbNight.IsVisible = false;
            }
            if(subcat.Name.Contains("Bris de glace") || subcat.Name.Contains("Ruptura del hielo") || subcat.Name.Contains("Entretien auto véhicule sociét") || subcat.Name.Contains("Empresa de mantenimiento de automóviles") || subcat.Name.Contains("Vetro rotto") || subcat.Name.Contains("Manutenzione auto auto aziendale"))
            {
                btnPdf.IsVisible = true;
                lblPdf.IsVisible = true;
                onlygetvat.IsVisible = true;
                lblonlygetvat.IsVisible = true;
            }
            else
            {
                btnPdf.IsVisible = false;
                lblPdf.IsVisible = false;
                onlygetvat.IsVisible = false;
                lblonlygetvat.IsVisible = false;
            }
        }

        /// <summary>
        /// The separator that the current culture does not use is swapped for the one it does, so
        /// in a comma culture "12.5" becomes "12,5". Setting Text raises this event again, but the
        /// second pass finds nothing to replace.
        /// </summary>
        void totalttc_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string decimalSeperator;
            if(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator == ",")
            {
                decimalSeperator = ".";
            }
            else
            {
                decimalSeperator = ",";
            }
            totalttc.Text = totalttc.Text.Replace(decimalSeperator, NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
        }

        /// <summary>
        /// Tapping a worker flips its IsSelected and adds or removes a note in the comment: the
        /// localized prefix, the first letter of the name, ". " and the first name. If that note is
        /// already there it is removed whatever the new state is. The list selection is then
        /// cleared so the same row can be tapped again.
        /// </summary>
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            SelectableItem selItem = e.SelectedItem as SelectableItem;
            if(selItem != null)
            {
                var worker = (LowWorker)selItem.Data;
                selItem.IsSelected = !selItem.IsSelected;

                string text = viewModel.Resources["EDITCOSTPAGE_WORKERWITH"] + worker.name.First().ToString() + ". " + worker.firstname;
                if(edtCommentaire.Text == null)
                {
                    edtCommentaire.Text = "";
                }
                if (edtCommentaire.Text.Contains(text))
                {
                    edtCommentaire.Text = edtCommentaire.Text.Replace(text, string.Empty);
                }
                else
                {
                    if (selItem.IsSelected)
                    {
                        edtCommentaire.Text += text;
                    }
                }
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// With three or more characters, the list shows workers whose name or first name starts
        /// with the text, ignoring case. Shorter text shows the full list. The filter is a lazy
        /// query, so it runs again each time it is enumerated.
        /// </summary>
        void tbxWorkerSearch_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (tbxWorkerSearch.Text.Length >= 3)
            {
                listWorker.ItemsSource = viewModel.LowWorkers.Where(a =>
                    a.Data.name.ToLower().StartsWith(tbxWorkerSearch.Text.ToLower())
                    || a.Data.firstname.ToLower().StartsWith(tbxWorkerSearch.Text.ToLower())
                );
            }
            else
            {
                listWorker.ItemsSource = viewModel.LowWorkers;
            }
        }

        /// <summary>
        /// Uses the same separator swap as totalttc_TextChanged for the converted amount.
        /// </summary>
        void ttcconvertit_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            string decimalSeperator;
            if (NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator == ",")
            {
                decimalSeperator = ".";
            }
            else
            {
                decimalSeperator = ",";
            }
            ttcconvertit.Text = ttcconvertit.Text.Replace(decimalSeperator, NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator);
        }

        async void btnPdf_Clicked(object sender, EventArgs e)
        {

            try {
                // On Android, the picker is limited to PNG, JPEG and PDF files.
                var customFileType = new FilePickerFileType(
                new Dictionary<DevicePlatform, IEnumerable<string>>
                        {
                    { DevicePlatform.Android, new[] { "image/png", "image/jpg", "image/jpeg", "application/pdf" } }
                        });
                var file = await FilePicker.PickAsync(new PickOptions
                {
                    PickerTitle = viewModel.Resources["COSTPAGE_BTNINSERTDOC"],
                    FileTypes = customFileType
                });
                UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);
                // A cancelled pick returns null, which keeps any earlier document and its label.
                if (file != null)
                {
                    lblPdf.Text = file.FileName;
                    pdfFile = file;
                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex) {
                // Errors from the picker are shown with their message added to the localized
                // failure text.
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LBL_FAILLOADDATA"] + ex.Message);
            }
            

        }
    }
}
