using LIBSaisieFrais.Models;
using LIBSaisieFrais.Services;
using LIBSaisieFrais.ViewModels.Roadmap;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Roadmap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoadMapWeek : CarouselPage
    {
    }
}
