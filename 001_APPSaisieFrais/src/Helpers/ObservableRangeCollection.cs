namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// The served MvvmHelpers collection (AddRange, ReplaceRange with one reset notification).
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
    }
}
