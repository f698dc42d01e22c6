/*
 * Wraps one home device as a selectable item whose name and icon are read from that device.
 * Replacing Device notifies all properties through the empty property name.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class SelectDeviceViewModel : BaseSelectViewModel
    {
        private HomeDevice device;

        public HomeDevice Device { get => device; set { device = value; OnPropertyChanged(string.Empty); } }

        public override string Name => Device.Name;
        public override string Icon => Device.CoverImage;

        public SelectDeviceViewModel(HomeDevice dev)
        {
            Device = dev;
        }
    }
}
