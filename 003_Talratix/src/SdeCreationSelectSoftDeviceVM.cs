/*
 * Lets the user choose one of the soft devices of the discovered device held in the state, then
 * either continue with that soft device or generate a new one. Each apply method records the
 * choice in the state and returns the next wizard step.
 */
using System.Collections.Generic;

namespace Talratix
{
    class SdeCreationSelectSoftDeviceVM : BaseObservable
    {
        public List<DdiSoftDevice> SoftDevices { get; }

        private DdiSoftDevice selectedSoftDevice;
        private readonly SdeCreationState state;

        public SdeCreationSelectSoftDeviceVM(SdeCreationState state)
        {
            this.state = state;
            SoftDevices = state.DiscoveredDevice.SoftDevices;
            // Requires at least one soft device; the first one is preselected.
            SelectedSoftDevice = SoftDevices[0];
        }

        public DdiSoftDevice SelectedSoftDevice
        {
            get { return selectedSoftDevice; }
            set { selectedSoftDevice = value; OnPropertyChanged("SelectedSoftDevice"); }
        }

        /// <summary>
        /// A private version exits, since nothing needs creating. More than one version leads to
        /// version selection; otherwise the wizard goes to name editing. For example, VersionCount
        /// 3 with no private version gives SelectVersion.
        /// </summary>
        public SdeCreationStep ApplySelectedSoftDevice()
        {
            state.SelectSoftDevice(SelectedSoftDevice);
            if (SelectedSoftDevice.HasPrivateVersion)
            {
                return SdeCreationStep.Exit;
            }
            if (SelectedSoftDevice.VersionCount > 1)
            {
                return SdeCreationStep.SelectVersion;
            }
            return SdeCreationStep.EditName;
        }

        public SdeCreationStep ApplyGenerateSoftDevice()
        {
            state.SelectSoftDevice(SelectedSoftDevice);
            // With ShouldGenerate set, the name step uses the names from the state instead of
            // cloud values, and CreateAsync generates instead of forking.
            state.ShouldGenerate = true;
            return SdeCreationStep.EditName;
        }

    }
}
