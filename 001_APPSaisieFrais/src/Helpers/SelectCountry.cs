using Xamarin.Forms;

namespace APPSaisieFrais.Helpers
{
    public static class SelectCountry
    {
        /// <summary>
        /// Name of the default country of the signed-in worker's company (Properties["idCompany"]).
        /// </summary>
        public static string SelectCountryByCompany()
        {
            object idCompany;
            Application.Current.Properties.TryGetValue("idCompany", out idCompany);
            switch (idCompany?.ToString())
            {
                case "2":
                    return "Espagne";
                case "3":
                    return "Italie";
                default:
                    return "France";
            }
        }
    }
}
