using System.ComponentModel;
using System.Globalization;
using APPSaisieFrais.Localization;
using APPSaisieFrais.Resx;
using Xamarin.Forms;

namespace APPSaisieFrais.ViewModels
{
    /// <summary>
    /// IsBusy and Title come from MvvmHelpers; Resources gives the texts of App.CurrentLanguage
    /// (French when none is chosen).
    /// </summary>
    public class BaseViewModel : MvvmHelpers.BaseViewModel
    {
        public LocalizedResources Resources { get; } = new LocalizedResources();
    }

    /// <summary>
    /// String indexer bound as Resources[KEY]; a CultureChangedMessage refreshes every binding.
    /// </summary>
    public class LocalizedResources : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public LocalizedResources()
        {
            MessagingCenter.Subscribe<object, CultureChangedMessage>(this, string.Empty, (sender, message) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]")));
        }

        public string this[string key] => AppResources.ResourceManager.GetString(key, Culture(App.CurrentLanguage));

        static CultureInfo Culture(string language)
        {
            switch (language)
            {
                case "ES":
                    return new CultureInfo("es");
                case "IT":
                    return new CultureInfo("it");
                default:
                    return CultureInfo.InvariantCulture;
            }
        }
    }
}
