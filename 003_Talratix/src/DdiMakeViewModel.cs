/*
 * Rebuilds the shared DdiState from its JSON and exposes the selected soft device name, plus the
 * discovered device and its display name.
 */
using Talratix.ViewModel;

namespace Talratix
{
    internal class DdiMakeViewModel
    {
        public string SoftDeviceName { get; }
        public string DeviceName { get; }
        public BridgeDiscoveredDevice Device { get; }
        public DdiState State { get; }

        public DdiMakeViewModel(string json)
        {
            State = new DdiState(json);

            SoftDeviceName = State.SelectedSoftDeviceName;
            DeviceName = State.DiscoveredDevice.DisplayName;
            Device = State.DiscoveredDevice;
        }
    }
}
