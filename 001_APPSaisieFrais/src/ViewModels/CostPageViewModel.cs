/*
 * Holds a CostPage model for data binding, creating a fresh empty one each time the view model is
 * constructed.
 */
namespace APPSaisieFrais.ViewModels
{
    public class CostPageViewModel : BaseViewModel
    {
        public LIBSaisieFrais.Models.CostPage CostPage { get; set; }
        public Xamarin.Forms.Command LoadChargesCommand { get; set; }

        public CostPageViewModel(string index)
        {
            this.CostPage = new LIBSaisieFrais.Models.CostPage();
        }
    }
}
