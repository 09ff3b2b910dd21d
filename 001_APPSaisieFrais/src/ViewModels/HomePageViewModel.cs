/*
 * Exposes three language display names, added in a fixed order by the constructor, as an
 * observable collection for binding.
 */
using System.Collections.ObjectModel;

namespace APPSaisieFrais.ViewModels
{
    class HomePageViewModel : BaseViewModel
    {
        public ObservableCollection<string> languages { get; set; } = new ObservableCollection<string>();

        public HomePageViewModel()
        {
            languages.Add("Français");
            languages.Add("Espagnol");
            languages.Add("Italien");
        }
    }
}
