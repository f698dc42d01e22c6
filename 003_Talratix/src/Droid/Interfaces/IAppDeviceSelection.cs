/*
 * Callback that receives the select view model whose selection toggled.
 */
using Talratix.ViewModel;

namespace Talratix.Droid.Interfaces
{
    internal interface IAppDeviceSelection
    {
        void SelectionToggled(BaseSelectViewModel vm);
    }
}
