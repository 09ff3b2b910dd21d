using SaisieFrais.Core.Modeles;
using SaisieFrais.Core.Repositories;
using SaisieFrais.Core.ServicesRepository;
using SaisieFrais.Core.ViewModels.Roadmap;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace APPSaisieFrais.Views.Roadmap
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoadMapWeek : CarouselPage
    {
        /// <summary>
        /// Each day of the week appears as its own page of this CarouselPage, so users swipe
        /// between days.
        /// </summary>
        public RoadMapWeek()
        {
            // Required before touching XAML-defined children, which exist only after this call.
            InitializeComponent();
        }
    }
}
