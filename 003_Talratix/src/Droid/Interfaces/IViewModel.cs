/*
 * Generic accessor that returns a view model of type T.
 */
namespace Talratix.Droid.Interfaces
{
    internal interface IViewModel<T>
    {
        T GetViewModel();
    }
}
