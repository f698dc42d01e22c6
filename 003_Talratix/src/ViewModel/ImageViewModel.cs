/*
 * Holds one image URL for binding; each set of URL raises a change notification, even when the
 * value is unchanged.
 */
#nullable enable


namespace Talratix.ViewModel
{
    internal class ImageViewModel : BaseViewModel
    {
        private string? url;

        public string? URL
        {
            get { return url; }
            set
            {
                url = value;
                OnPropertyChanged(nameof(URL));
            }
        }

        public ImageViewModel()
        {
        }
    }
}
