/*
 * Wraps an object as a list entry with an IsSelected flag that notifies bindings; the generic form
 * reads and writes the same stored object typed as T.
 */
using MvvmHelpers;

namespace APPSaisieFrais.Helpers
{
    /// <summary>
    /// A list entry that can be ticked; IsSelected notifies its binding.
    /// </summary>
    public class SelectableItem : ObservableObject
    {
        private bool isSelected;

        public SelectableItem(object data)
        {
            Data = data;
        }

        public object Data { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }

    public class SelectableItem<T> : SelectableItem
    {
        public SelectableItem(T data) : base(data)
        {
        }

        public new T Data
        {
            // If Data was set through the base type to an object that is not a T, this cast
            // throws.
            get => (T)base.Data;
            set => base.Data = value;
        }
    }
}
