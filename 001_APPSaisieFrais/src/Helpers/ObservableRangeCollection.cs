namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// An observable collection whose AddRange and ReplaceRange raise one reset notification.
    /// </summary>
    public class ObservableRangeCollection<T> : MvvmHelpers.ObservableRangeCollection<T>
    {
    }
}
