/*
 * Abstract base for a selectable list item with a name and icon; setting IsSelected always raises
 * a change notification, even when unchanged.
 */
namespace Talratix.ViewModel
{
    abstract class BaseSelectViewModel : BaseViewModel
    {
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public abstract string Name { get; }
        public abstract string Icon { get; }

        bool isSelected;
    }
}
