/*
 * Abstract connected view model whose subclasses supply an icon URL.
 */
using Android.Content;
using Android.Widget;
using Talratix.Cloud;

namespace Talratix.ViewModel
{
    abstract class IconProviderViewModel : ConnectedViewModel
    {
        public abstract string IconUrl { get; }
    }
}
