/*
 * Holds a Loading flag that starts true and raises a change notification on every set, even when
 * the value is unchanged.
 */
namespace Talratix.ViewModel
{
    internal class StudioViewModel : ConnectedViewModel
    {
        public bool Loading
        {
            get { return loading; }
            set
            {
                loading = value;
                OnPropertyChanged( nameof( Loading ) );
            }
        }

        private bool loading = true;

        public StudioViewModel()
        {

        }
    }

}
