/*
 * Lists the versions of the selected soft device of the discovered device and writes the chosen
 * one back to the shared creation state.
 */
using Talratix.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace Talratix
{
    class SdeCreationSelectVersionVM : BaseObservable
    {
        private DdiSoftDeviceVersion selectedVersion;
        private readonly SdeCreationState state;
        
        public List<DdiSoftDeviceVersion> Versions { get; }
        
        public DdiSoftDeviceVersion SelectedVersion
        {
            get
            {
                return selectedVersion;
            }
            set
            {
                selectedVersion = value;
                OnPropertyChanged(nameof(SelectedVersion));
            }
        }

        public SdeCreationSelectVersionVM(SdeCreationState state)
        {
            this.state = state;
            
            var device = state.DiscoveredDevice;
            // The list must hold at least one version, because the constructor falls back to its
            // first entry.
            Versions = device.GetVersions(state.SelectedSoftDeviceName);

            // From the versions available, pick the development one if present, otherwise the first
            string preferred = "development";
            // SingleOrDefault returns null when no version is "development" and throws if more
            // than one is.
            var preferredExists = Versions.SingleOrDefault(s => s.ReleaseStatus == preferred);
            SelectedVersion = preferredExists ?? Versions[0];
        }

        /// <summary>
        /// Copies the chosen version and its release status into the shared state.
        /// </summary>
        public void ApplySelectedVersion()
        {
            state.SelectVersion(SelectedVersion);
        }
    }
}
