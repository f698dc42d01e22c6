/*
 * Rebuilds the shared DdiState from its JSON and exposes the selected soft device name and the
 * discovered device's display name.
 */
using Talratix.ViewModel;

namespace Talratix
{
    internal class DdiEarlyAccessViewModel
    {
        public string SoftDeviceName { get; private set; }
        public string DeviceName { get; private set; }
        public DdiState State { get; }

        public DdiEarlyAccessViewModel(string json)
        {
            State = new DdiState(json);
            SoftDeviceName = State.SelectedSoftDeviceName;
            DeviceName = State.DiscoveredDevice.DisplayName;
        }
    }
}
