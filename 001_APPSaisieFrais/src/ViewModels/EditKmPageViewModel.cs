/*
 * Adds no state or behaviour to BaseViewModel; its constructor is empty.
 */
namespace APPSaisieFrais.ViewModels
{
    class EditKmPageViewModel : BaseViewModel
    {
        public EditKmPageViewModel()
        {
        }
    }
}
