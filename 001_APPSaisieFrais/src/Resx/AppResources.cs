using System.Resources;

namespace APPSaisieFrais.Resx
{
    /// <summary>
    /// Texts of AppResources.resx (French) with its Spanish and Italian satellites.
    /// </summary>
    public class AppResources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("APPSaisieFrais.Resx.AppResources", typeof(AppResources).Assembly);

        public static string APP_VERSION => ResourceManager.GetString("APP_VERSION");

        public static string MAIL_BAD_VEHICLE => ResourceManager.GetString("MAIL_BAD_VEHICLE");
    }
}
