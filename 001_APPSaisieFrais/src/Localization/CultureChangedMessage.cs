namespace APPSaisieFrais.Localization
{
    /// <summary>
    /// Sent through MessagingCenter (sender type object, empty message name) when the app's
    /// language is set; view models then refresh their Resources bindings.
    /// </summary>
    public class CultureChangedMessage
    {
        public string Language { get; }

        public CultureChangedMessage(string language)
        {
            Language = language;
        }
    }
}
