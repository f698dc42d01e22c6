/*
 * Returns the view model layer's ActivityProvider to whoever holds this.
 */
namespace Talratix.Droid.Interfaces
{
    internal interface IActivityProvider
    {
        Talratix.ViewModel.ActivityProvider GetActivityProvider();
    }
}
