using Xamarin.Forms;

namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// Entry of the amount fields; the platforms draw it without an underline.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
