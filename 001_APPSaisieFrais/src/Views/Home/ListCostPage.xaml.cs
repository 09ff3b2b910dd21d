/*
 * Shows the list of costs through a ListCostViewModel bound as the page's context, and adds a cost
 * by taking a photo. The photo's path goes to OcrEngine.Main, and its XML result fills an OcrData
 * on a new EditCostPage before that page is pushed. Tapping an item opens a CostPage for the
 * item's index and takes this page out of the stack. Costs load on appearing only while the list
 * is empty; pull-to-refresh reloads them. CompressImage re-encodes image bytes as JPEG at quality
 * 20.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using APPSaisieFrais.Services;
using APPSaisieFrais.ViewModels;
using LIBSaisieFrais.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListCostPage : ContentPage
    {
        private ListCostViewModel viewModel;

        public ListCostPage()
        {
            InitializeComponent();
            if (this.viewModel == null)
                this.BindingContext = this.viewModel = new ListCostViewModel(this);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            this.listCosts.RefreshCommand = new Xamarin.Forms.Command(() =>
            {
                this.viewModel.LoadCostsCommand.Execute(null);
                // Clears the refresh spinner as soon as Execute returns.
                this.listCosts.IsRefreshing = false;  
            });
            // When a registration is stored, adding is disabled from the 18th onward unless
            // lastEditKm is in the current month (and year); checked once, at construction.
            if (Application.Current.Properties.ContainsKey("registration") && !string.IsNullOrEmpty(Application.Current.Properties["registration"].ToString()))
            {
                // Expects "lastEditKm" to hold a DateTime whenever a registration is stored; a
                // missing key or another type throws here.
                DateTime lastEditKm = (DateTime)Application.Current.Properties["lastEditKm"];
                if (DateTime.Today.Day > 17)
                {
                    if (lastEditKm.Month != DateTime.Today.Month || lastEditKm.Year != DateTime.Today.Year)
                    {
                        this.btnAddCost.IsEnabled = false;
                    }
                }
            }
        }

        private async void AddCost_Clicked(object sender, EventArgs e)
        {
            // The plugin must be initialized before its camera flags are read.
            await CrossMedia.Current.Initialize();

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync(viewModel.Resources["LISTCOSTPAGE_NOCAMERA"],
                    viewModel.Resources["LBL_ERROR"],
                    viewModel.Resources["BTN_ACCEPT"]);
                return;
            }

            // The photo stays out of the album, at medium size and JPEG quality 95; cancelling
            // yields null and the method ends.
            MediaFile photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                SaveToAlbum = false,
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 95
            });
            if (photo == null)
                return;
            EditCostPage ecp = new EditCostPage(this, photo);
            // The loading mask covers the OCR call and the navigation, and is hidden only after
            // the push completes.
            UserDialogs.Instance.ShowLoading(viewModel.Resources["LBL_LOADING"], MaskType.Black);
            var xmlResult = await OcrEngine.Main(photo.Path);
            // Each field takes the text of the first child of the first matching tag, and is null
            // when the tag or its child is absent; Total swaps dots for commas, so "12.50" becomes
            // "12,50".
            ecp.ocrData = new OcrData()
            {
                Total = xmlResult.GetElementsByTagName("total")?.Item(0)?.ChildNodes[0]?.InnerText?.Replace(".",","),
                Date = xmlResult.GetElementsByTagName("date")?.Item(0)?.ChildNodes[0]?.InnerText,
                Time = xmlResult.GetElementsByTagName("time")?.Item(0)?.ChildNodes[0]?.InnerText,
                Title = xmlResult.GetElementsByTagName("name")?.Item(0)?.ChildNodes[0]?.InnerText

            };
            // Runs after ocrData is assigned, so the edit page can show the OCR values.
            ecp.DisplayData();
            await this.Navigation.PushAsync(ecp);
            UserDialogs.Instance.HideLoading();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reloading only when empty keeps the current list when the user comes back from
            // another page.
            if (this.viewModel.CostsWithImg.Count == 0)
                this.viewModel.LoadCostsCommand.Execute(null);
        }

        private async void listCosts_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            CostPage editionPage = new CostPage(((ListCostViewModel.CostWithImg)e.Item).index, this);
            await this.Navigation.PushAsync(editionPage);
            // After the push the stack ends [ListCostPage, CostPage], so index Count - 2 is this
            // page; removing it means back does not return here.
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
        }

        /// <summary>
        /// Returns null for empty input; otherwise decodes the bytes and returns them re-encoded as
        /// JPEG.
        /// </summary>
        public static byte[] CompressImage(byte[] inputBytes)
        {
            if (inputBytes.Length == 0)
                return null;
            long outputQuality = 20;
            byte[] res;
            using (MemoryStream inputStream = new MemoryStream(inputBytes))
            {
                var orignalImage = System.Drawing.Image.FromStream(inputStream);
                // First throws if no codec matches the JPEG format GUID.
                var jpegEncoder = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
                var encoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                // Quality is on a 0–100 scale and is passed as a long.
                encoderParameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, outputQuality);

                using (MemoryStream outputStream = new MemoryStream())
                {
                    orignalImage.Save(outputStream, jpegEncoder, encoderParameters);
                    res = outputStream.ToArray();
                }
                orignalImage.Dispose();
            }
            return res;
        }
    }
}
