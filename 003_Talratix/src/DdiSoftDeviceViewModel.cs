/*
 * Offers the soft devices of the device found during scanning for the user to choose from,
 * preselects the first one, and writes the choice into the shared DdiState.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Talratix.ViewModel;

namespace Talratix
{
    class DdiSoftDeviceViewModel : ConnectedViewModel
    {
        DdiSoftDevice selectedSoftDevice;

        public List<DdiSoftDevice> SoftDevices { get; }

        public DdiSoftDevice SelectedSoftDevice 
        { 
            get => selectedSoftDevice;
            set
            {
                selectedSoftDevice = value;
                OnPropertyChanged(nameof(SelectedSoftDevice));
            }
        }
        
        public DdiState State { get; }

        public DdiSoftDeviceViewModel(string json)
        {
            State = new DdiState(json);
            var bridgeDevice = new DdiDevice(State.DiscoveredDevice);
            SoftDevices = bridgeDevice.SoftDevices;
            SelectedSoftDevice = SoftDevices[0];
        }

        /// <summary>
        /// With exactly one version, its default is stored and the flow goes straight to Add;
        /// otherwise the version is chosen in the following step.
        /// </summary>
        public DdiStep GetNextStep()
        {
            State.SelectedSoftDeviceName = SelectedSoftDevice.Name;
            if (SelectedSoftDevice.VersionCount == 1)
            {
                State.SelectedSoftDeviceVersion = SelectedSoftDevice.DefaultVersion.Version;
                return DdiStep.Add;
            }

            return DdiStep.VersionSelect;
        }
    }
}
