/*
 * Wraps a StudioDeviceLink's name and description for editing with description validation, and
 * builds a new link from the edited values.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    class AppDeviceBindingViewModel : BaseDescViewModel
    {
        public AppDeviceBindingViewModel(StudioDeviceLink link) : base(link.Name, link.Desc)
        {
        }

        public StudioDeviceLink ToModel()
        {
            return new StudioDeviceLink (Name, Desc);
        }
    }
}
