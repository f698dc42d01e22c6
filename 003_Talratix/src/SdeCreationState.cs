/*
 * Mutable state shared by the steps of soft device creation. It holds the chosen protocol, whether
 * creation is possible and why not, the selected home or discovered device, the selected soft
 * device name, version and release status, and the names the user types. The reset methods nest:
 * ResetForProtocolSelection clears the protocol options, then calls ResetForDeviceSelection.
 * SelectProtocol returns the next step. The two device-selection methods keep HomeDevice and
 * DiscoveredDevice from both being set at once.
 */
namespace Talratix
{
    using Talratix.Model;
    using System;
    using System.Linq;

    class SdeCreationState
    {
        public string ProtocolId { get; set; }
        /// <summary>
        /// Looked up from ProtocolConfig on every read.
        /// </summary>
        public string ProtocolName => ProtocolConfig.For(ProtocolId).DisplayName;

        public enum NotPossibleReason
        {
            None,
            NotFoundNotEnabled,     // Device didn't respond to Discover, and not in agent home
            NotFoundNotAvailable,   // Protocol cannot be installed
            Disconnected            // Cannot connect to agent
        }

        /// <summary>
        /// Written only on the failing paths of CheckIfPossible and cleared only by
        /// ResetForProtocolSelection.
        /// </summary>
        NotPossibleReason notPossibleReason = NotPossibleReason.None;

        public bool NotPossibleBecauseDisconnected => notPossibleReason == NotPossibleReason.Disconnected;
        public bool NotPossibleBecauseDisabled => notPossibleReason == NotPossibleReason.NotFoundNotEnabled;
        public bool NotPossibleBecauseUnavailable => notPossibleReason == NotPossibleReason.NotFoundNotAvailable;

        public HomeDevice HomeDevice { get; private set; }
        public bool HasHomeDevice => HomeDevice != null;

        public DdiDevice DiscoveredDevice { get; private set; }
        public bool HasDiscoveredDevice => DiscoveredDevice != null;

        public string SelectedSoftDeviceName { get; private set; }
        public string SelectedReleaseStatus { get; private set; }
        public string SelectedVersion { get; private set; }
        /// <summary>
        /// True only for "production" or "experimental". A "development" or empty release status
        /// counts as unpublished.
        /// </summary>
        public bool SelectedIsPublished => (SelectedReleaseStatus == "production" || SelectedReleaseStatus == "experimental");
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string ModelNumber { get; set; }

        // Used when the device was not found
        public bool ShouldGenerate { get; set; }
        public bool GeneratedButNoHwPanel { get; set; }

        // Used to display options
        public bool ShowNotOnTheList { get; private set; }
        public bool IncludeDiscovered { get; private set; }

        public bool ViaNotInTheList { get; set; }

        public string Name { get; set; }

        public SdeCreationState()
        {
        }

        public void ResetForProtocolSelection()
        {
            ProtocolId = string.Empty;
            ShowNotOnTheList = false;
            IncludeDiscovered = false;
            ViaNotInTheList = false;
            notPossibleReason = NotPossibleReason.None;
            ResetForDeviceSelection();
        }

        /// <summary>
        /// ProtocolId is stored even when the check fails, and the display flags then keep their
        /// earlier values. A protocol that passes the check must still appear in the switch below,
        /// or the step is Exit.
        /// </summary>
        public SdeCreationStep SelectProtocol(string protocolId)
        {
            ProtocolId = protocolId;

            // Check first if this can even be done currently
            if (!CheckIfPossible(protocolId))
            {
                return SdeCreationStep.NotPossible;
            }

            // Offering a "not on the list" entry depends on the protocol's template support.
            ShowNotOnTheList = ProtocolConfig.For(protocolId).SupportsTemplate;

            switch (protocolId)
            {
                case "com.dalvadex.lan":
                    IncludeDiscovered = true;
                    break;
                case "com.dalvadex.bluetoothgatt":
                    IncludeDiscovered = true;
                    break;
                // Example: this protocol leaves IncludeDiscovered false and still leads to
                // SelectDevice.
                case "com.dalvadex.bluetoothspp":
                    IncludeDiscovered = false;
                    break;

                case "com.dalvadex.app.android":
                    IncludeDiscovered = false;
                    break;

                case "com.dalvadex.openzwave":
                    IncludeDiscovered = true;
                    break;

                case "com.dalvadex.insteonplm":
                    IncludeDiscovered = true;
                    break;

                case "com.dalvadex.hue":
                    IncludeDiscovered = true;
                    break;

                case "com.dalvadex.connector":
                    IncludeDiscovered = true;
                    break;

                default:
                    DebugAlert.Fail("Unsupported protocol in SdeCreation: " + protocolId);
                    return SdeCreationStep.Exit;
            }

            return SdeCreationStep.SelectDevice;
        }

        /// <summary>
        /// Leaves the protocol, the display flags and ViaNotInTheList unchanged. Only the device,
        /// soft device and name fields are cleared.
        /// </summary>
        public void ResetForDeviceSelection()
        {
            HomeDevice = null;
            DiscoveredDevice = null;
            ShouldGenerate = false;
            GeneratedButNoHwPanel = false;
            SelectedSoftDeviceName = string.Empty;
            SelectedReleaseStatus = string.Empty;
            SelectedVersion = string.Empty;
            Name = string.Empty;
            Manufacturer = string.Empty;
            Model = string.Empty;
            ModelNumber = string.Empty;
        }

        /// <summary>
        /// Copies the soft device name, release status and version from the home device. Name,
        /// manufacturer and model keep their values.
        /// </summary>
        public void SelectFromHome(HomeDevice device)
        {
            HomeDevice = device;
            DiscoveredDevice = null;
            ViaNotInTheList = false;
            ShouldGenerate = false;

            SelectedSoftDeviceName = device.SoftDeviceName;
            SelectedReleaseStatus = device.ReleaseStatus;
            SelectedVersion = device.Version;
        }

        /// <summary>
        /// With several soft devices or a developer device, the selection is left blank for a later
        /// step. Otherwise the first soft device and its development default version are taken,
        /// which requires SoftDevices to have an entry.
        /// </summary>
        public void SelectFromDiscovered(DdiDevice device)
        {
            HomeDevice = null;
            DiscoveredDevice = device;
            ViaNotInTheList = false;
            ShouldGenerate = false;

            // Softdevices could be unavaiable for selection
            if (device.HasMultipleSoftDevices)
            {
                SelectedSoftDeviceName = string.Empty;
                SelectedReleaseStatus = string.Empty;
                SelectedVersion = string.Empty;
                return;
            }

            if (device.IsDeveloper)
            {
                SelectedSoftDeviceName = string.Empty;
                SelectedReleaseStatus = string.Empty;
                SelectedVersion = string.Empty;
                return;
            }

            SelectedSoftDeviceName = device.SoftDevices[0].Name;
            SelectedReleaseStatus = device.SoftDevices[0].DefaultVersionForDevelopment.ReleaseStatus;
            SelectedVersion = device.SoftDevices[0].DefaultVersionForDevelopment.Version;
        }

        public void SelectSoftDevice(DdiSoftDevice softDevice)
        {
            ShouldGenerate = false;
            SelectedSoftDeviceName = softDevice.Name;
            // A single version is selected at once. With more than one, the earlier version fields
            // stay until SelectVersion is called.
            if (softDevice.VersionCount == 1)
            {
                SelectedVersion = softDevice.DefaultVersion.Version;
                SelectedReleaseStatus = softDevice.DefaultVersion.ReleaseStatus;
            }
        }

        /// <summary>
        /// Clears the whole device selection and then marks the path, because
        /// ResetForDeviceSelection does not touch this flag.
        /// </summary>
        public void SetViaNotOnTheList()
        {
            ResetForDeviceSelection();
            ViaNotInTheList = true;
        }

        public void SelectVersion(DdiSoftDeviceVersion version)
        {
            SelectedVersion = version.Version;
            SelectedReleaseStatus = version.ReleaseStatus;
        }

        /// <summary>
        /// The order of checks matters: an enabled protocol or an existing home device on it passes
        /// even when the bridge is disconnected. For example, a disconnected bridge with one home
        /// device on "com.dalvadex.hue" still returns true.
        /// </summary>
        private bool CheckIfPossible(string protocolId)
        {
            // Templates can always be used, so no need to check rest
            if (ProtocolConfig.For(protocolId).SupportsTemplate)
            {
                return true;
            }

            // Without a local bridge, the reason is Disconnected.
            var bridge = AppContext.DataModel.LocalBridge();
            if (bridge == null)
            {
                notPossibleReason = NotPossibleReason.Disconnected;
                return false;
            }

            if (bridge.IsProtocolEnabled(protocolId))
            {
                return true;
            }

            if (AppContext.DataModel.GetHomeDeviceList().Any(s => s.ProtocolId == protocolId))
            {
                return true;
            }

            // Reached only when the protocol is not enabled and no home device uses it.
            if (!bridge.Connected)
            {
                notPossibleReason = NotPossibleReason.Disconnected;
                return false;
            }

            bool supported = bridge.IsProtocolSupported(protocolId);
            // On a connected bridge, a supported but not enabled protocol gives
            // NotFoundNotEnabled. An unsupported one gives NotFoundNotAvailable.
            notPossibleReason = supported ? NotPossibleReason.NotFoundNotEnabled : NotPossibleReason.NotFoundNotAvailable;
            return false;
        }
    }
}
