using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LIBSaisieFrais.Metier;
using LIBSaisieFrais.Modeles.Autres;
using APPSaisieFrais.Vues;
using APPSaisieFrais.Vues.Roadmap;
namespace APPSaisieFrais.Views.Roadmap
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class RoadMapWeek : CarouselPage
    {     
        
    }
}
