/*
 * Turns a device reported by bridge discovery into the observable model that a device list shows,
 * together with its soft devices and their versions. DdiSoftDevice keeps up to three versions and
 * tags each with a release status by slot: private as development, vetting as experimental, public
 * as production. DdiDevice.Update copies the bridge fields and works out a failure text. Populate
 * then rebuilds the soft device list and the developer flag, and ConfigureUi derives note,
 * highlight and action text from ownership, developer, experimental and failure state. Update ends
 * by raising change notification for every property.
 */
using Android.Graphics.Drawables;
using Android.Widget;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;

namespace Talratix
{
    // A board might have multiple SoftDevices.
    internal class DdiSoftDeviceVersion
    {
        public string Version { get; private set; }
        public string ChangeLog { get; private set; }
        public string ReleaseStatus { get; }
        public string CoverImageURI { get; }
        public bool HasChangeLog => !string.IsNullOrWhiteSpace(ChangeLog);
        /// <summary>
        /// False only for the statuses "wanted" and "abandoned"; any other status, including null,
        /// counts as visible.
        /// </summary>
        public bool IsVisibleVersion => ReleaseStatus != "wanted" && ReleaseStatus != "abandoned";
        public bool IsProduction => ReleaseStatus == "production";
        public bool IsDevelopment => ReleaseStatus == "development";
        public bool IsExperimental => ReleaseStatus == "experimental";

        public DdiSoftDeviceVersion(BridgeDiscoveredSoftDeviceVersion version, string releaseStatus)
        {
            Version = version.Version;
            ChangeLog = version.ChangeLog;
            CoverImageURI = version.CoverImageURI;
            ReleaseStatus = releaseStatus;
        }
    }

    internal class DdiSoftDevice
    {
        public string Name { get; private set; }

        public DdiSoftDeviceVersion PublicVersion { get; }
        public DdiSoftDeviceVersion VettingVersion { get; private set; }
        public DdiSoftDeviceVersion PrivateVersion { get; }
        public string MakerWantedName { get; private set; }

        public bool HasPublicVersion => PublicVersion != null;
        public bool HasVettingVersion => VettingVersion != null;
        public bool HasPrivateVersion => PrivateVersion != null;
        /// <summary>
        /// True only when the vetting slot is the sole filled slot; discarding the vetting version
        /// makes it false.
        /// </summary>
        public bool IsExperimental => !HasPublicVersion && !HasPrivateVersion && HasVettingVersion;

        public string CoverImageURI
        {
            // Versions with an empty URI are skipped, so a public version without an image falls
            // back to the vetting one. The result is null when no version has an image.
            get
            {
                // Public > Vetting > Private.
                if (HasPublicVersion && !string.IsNullOrEmpty(PublicVersion.CoverImageURI))
                    return PublicVersion.CoverImageURI;

                if (HasVettingVersion && !string.IsNullOrEmpty(VettingVersion.CoverImageURI))
                    return VettingVersion.CoverImageURI;

                if (HasPrivateVersion && !string.IsNullOrEmpty(PrivateVersion.CoverImageURI))
                    return PrivateVersion.CoverImageURI;

                return null;
            }
        }

        /// <summary>
        /// Counts the filled version slots, from 0 to 3.
        /// </summary>
        public int VersionCount
        {
            get
            {
                int count = 0;

                if (HasPublicVersion)
                    ++count;

                if (HasVettingVersion)
                    ++count;

                if (HasPrivateVersion)
                    ++count;

                return count;
            }
        }

        public bool IsWanted => !string.IsNullOrEmpty(MakerWantedName);

        /// <summary>
        /// Prefers public, then vetting, then private; null when no slot is filled.
        /// </summary>
        public DdiSoftDeviceVersion DefaultVersion
        {
            get
            {
                if (HasPublicVersion)
                    return PublicVersion;

                if (HasVettingVersion)
                    return VettingVersion;

                return PrivateVersion;
            }
        }

        // For developers. Dev > Exp > Prod.
        public DdiSoftDeviceVersion DefaultVersionForDevelopment
        {
            // Returns null when no slot is filled.
            get
            {
                if (HasPrivateVersion)
                    return PrivateVersion;

                if (HasVettingVersion)
                    return VettingVersion;

                return PublicVersion;
            }
        }

        public DdiSoftDevice(BridgeDiscoveredSoftDevice sd)
        {
            Name = sd.Name;

            // Each slot gets a fixed release status, so IsDevelopment, IsExperimental and
            // IsProduction on a version tell which slot it came from.
            if (sd.HasPrivateVersion)
                PrivateVersion = new DdiSoftDeviceVersion(sd.PrivateVersion, "development");

            if (sd.HasVettingVersion)
                VettingVersion = new DdiSoftDeviceVersion(sd.VettingVersion, "experimental");

            if (sd.HasPublicVersion)
                PublicVersion = new DdiSoftDeviceVersion(sd.PublicVersion, "production");

            MakerWantedName = sd.MakerWantedName;
        }

        /// <summary>
        /// Clears only the vetting slot; VersionCount, DefaultVersion and IsExperimental change to
        /// match.
        /// </summary>
        public void DiscardVettingVersion()
        {
            VettingVersion = null;
        }
    }

    internal sealed class DdiDevice : BaseObservable
    {
        public bool Ignore { get; private set; } // we ignore this device.

        public string DiscoveryId => BridgeDevice.DiscoveryId;

        private string protocolId;
        public string ProtocolId
        {
            get => protocolId;
            private set
            {
                protocolId = value;
                OnPropertyChanged("ProtocolId");
            }
        }
        public JObject HwId => BridgeDevice.HwId;
        /// <summary>
        /// Throws if the bridge device has no HwId, whereas ConfigString returns null when Config
        /// is missing.
        /// </summary>
        public string HwIdString => BridgeDevice.HwId.ToString();
        public JObject Config => BridgeDevice.Config;
        public string ConfigString => BridgeDevice.Config?.ToString();

        private string name;
        public string Name
        {
            get => name;
            private set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string ModelNumber { get; private set; }

        public bool OwnedByOther { get; private set; }
        public long? OwnerId { get; private set; }
        /// <summary>
        /// Holds only the soft devices that are not wanted; Populate clears and refills it on every
        /// Update.
        /// </summary>
        public List<DdiSoftDevice> SoftDevices = new List<DdiSoftDevice>();
        public bool HasMultipleSoftDevices => SoftDevices.Count > 1;

        private bool showNote;
        public bool ShowNote
        {
            get => showNote;
            private set
            {
                showNote = value;
                OnPropertyChanged("ShowNote");
            }
        }

        private string noteText;
        public string NoteText
        {
            get => noteText;
            private set
            {
                noteText = value;
                OnPropertyChanged("NoteText");
            }
        }

        private bool highlightNote;
        public bool HighlightNote
        {
            get => highlightNote;
            private set
            {
                highlightNote = value;
                OnPropertyChanged("HighlightNote");
            }
        }

        private bool showExtNote;
        public bool ShowExtNote
        {
            get => showExtNote;
            private set
            {
                showExtNote = value;
                OnPropertyChanged("ShowExtNote");
            }
        }

        private string actionText;
        public string ActionText
        {
            get => actionText;
            private set
            {
                actionText = value;
                OnPropertyChanged("ActionText");
            }
        }

        private bool accessAlreadyRequested;
        public bool IsDeveloper { get; private set; }
        public bool IsWanted { get; private set; }
        public string MakerWantedName { get; private set; }
        /// <summary>
        /// True only when there is exactly one soft device and it has nothing but a vetting
        /// version.
        /// </summary>
        public bool IsExperimental => SoftDevices.Count == 1 && SoftDevices[0].IsExperimental;
        /// <summary>
        /// Unlike IsExperimental, this allows several soft devices. Two vetting-only soft devices
        /// give true here and false for IsExperimental, and an empty list gives false.
        /// </summary>
        public bool OnlyExperimental
        {
            get
            {
                if (SoftDevices.Count == 0)
                    return false;

                foreach (var sd in SoftDevices)
                {
                    if (!sd.IsExperimental)
                        return false;
                }

                return true;
            }
        }

        public bool AccessAlreadyRequested
        {
            get => accessAlreadyRequested;
            // Every assignment recomputes the UI texts, including the one Update makes before
            // Populate runs. That first pass still sees the previous soft devices and developer
            // flag, and the ConfigureUi call at the end of Populate settles the final values.
            set
            {
                accessAlreadyRequested = value;
                ConfigureUi();
                OnPropertyChanged("AccessAlreadyRequested");
            }
        }
        /// <summary>
        /// Looks up the protocol configuration for ProtocolId on every read.
        /// </summary>
        public bool IsSuspendable => ProtocolConfig.For(ProtocolId).Suspendable;

        public BridgeDiscoveredDevice BridgeDevice { get; private set; }

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool ShowZWaveNote => ProtocolId == "com.dalvadex.openzwave" && IsDeveloper;

        public bool AlreadyAdded { get; private set; }
        public bool HasFailed => !string.IsNullOrEmpty(FailReason);
        public string FailReason { get; private set; }

        public DdiDevice(BridgeDiscoveredDevice device)
        {
            Update(device);
        }

        public void Update(BridgeDiscoveredDevice device)
        {
            // Must be assigned first, because the AccessAlreadyRequested setter below runs
            // ConfigureUi, which reads BridgeDevice.
            BridgeDevice = device;
            OwnedByOther = device.IsOwnedByOther;
            AccessAlreadyRequested = device.AccessAlreadyRequested;
            ProtocolId = device.ProtocolId;
            Manufacturer = Util.StringOrEmpty(device.Manufacturer);
            Model = Util.StringOrEmpty(device.Model);
            ModelNumber = Util.StringOrEmpty(device.ModelNumber);
            // A blank display name keeps the previous Name, which is null for a new device.
            if (!string.IsNullOrWhiteSpace(device.DisplayName))
            {
                Name = device.DisplayName;
            }
            AlreadyAdded = device.AlreadyAdded;

            // Any reason other than the two listed leaves FailReason empty, so HasFailed is false.
            switch (device.GetFailReason())
            {
                case DiscoveredDeviceFailReason.Unprovisioned:
                    FailReason = I18N.String(I18N.DdiFailUnprovisioned);
                    break;
                case DiscoveredDeviceFailReason.Unknown:
                    FailReason = I18N.Format(I18N.DdiFailUnprovisioned, device.FailReason);
                    break;
                default:
                    FailReason = string.Empty;
                    break;
            }

            // Populate reads ProtocolId and BridgeDevice, so it must run after both are assigned.
            Populate();
            OnAllPropertiesChanged();
        }

        private void ConfigureUi()
        {
            // An ignored device keeps whatever UI texts it already had.
            if (Ignore)
                return;

            // The first matching branch sets the base texts, and ownership by others takes
            // precedence over developer mode.
            if (OwnedByOther)
            {
                ActionText = AccessAlreadyRequested ? I18N.String(I18N.DdiResend) : I18N.String(I18N.DdiRequestAccess);
                ShowNote = true;

                if (string.IsNullOrEmpty(BridgeDevice.OwnerFullName))
                    NoteText = I18N.String(I18N.DdiOwnedByOthersNote);
                else
                    NoteText = I18N.Format(I18N.DdiOwnedByNote, BridgeDevice.OwnerFullName);

                HighlightNote = false;
            }
            else if (IsDeveloper)
            {
                ShowNote = true;
                NoteText = I18N.String(I18N.DdiMakerMode);
                ShowExtNote = true;
                HighlightNote = true;
                ActionText = I18N.String(I18N.DdiDialogButtonAdd);
            }
            else
            {
                ShowNote = false;
                NoteText = null;
                HighlightNote = false;
                ShowExtNote = false;
                ActionText = I18N.String(I18N.DdiDialogButtonAdd);
            }

            // Experimental state then overrides the note text and shows the extended note, keeping
            // the action text and highlight set above.
            if (IsExperimental)
            {
                ShowNote = true;

                if (OwnedByOther)
                    NoteText = I18N.String(I18N.DdiOwnedByOthersEarlyAccessNote);
                else
                    NoteText = I18N.String(I18N.DdiEarlyAccessNote);

                ShowExtNote = true;
            }

            // A failure is applied last, so its reason replaces any earlier note. For example, an
            // experimental device owned by others that failed shows FailReason highlighted, with
            // the request-access or resend action.
            if (HasFailed)
            {
                ShowNote = true;
                NoteText = FailReason;
                HighlightNote = true;
            }
        }

        private void Populate()
        {
            // Call this only after 'ProtocolId' is set.
            IsWanted = BridgeDevice.IsWanted;

            SoftDevices.Clear();
            // Soft devices are copied only when the bridge reports matches or the device is
            // wanted; otherwise the list stays empty.
            if (BridgeDevice.HasSoftDeviceMatches || IsWanted)
            {
                foreach (var old in BridgeDevice.SoftDevices)
                {
                    var sd = new DdiSoftDevice(old);
                    // Wanted soft devices are not listed; only their name is kept, and with
                    // several the last one wins.
                    if (sd.IsWanted)
                        MakerWantedName = sd.MakerWantedName;
                    else
                        SoftDevices.Add(sd);
                }
            }

            // Reset on every Populate, so a device that gains matches or an owner drops out of
            // developer mode.
            IsDeveloper = false;
            // Only a device not owned by others and without soft device matches is checked for
            // developer mode. This reads BridgeDevice.IsOwnedByOther, not the OwnedByOther
            // property that SetAlreadyOwned changes.
            if (!BridgeDevice.IsOwnedByOther && !BridgeDevice.HasSoftDeviceMatches)
            {
                PopulateDeveloperDevice();
            }

            ConfigureUi();
        }

        private void PopulateDeveloperDevice()
        {
            Log.Debug("The following device is considered a Maker Mode device");
            Log.Debug("discoveryId " + DiscoveryId + ", HwId " + HwIdString + ", DisplayName " + BridgeDevice.DisplayName);

            // Developer mode depends only on whether the protocol configuration for ProtocolId
            // knows the device identity.
            IsDeveloper = ProtocolConfig.For(ProtocolId).KnowsDeviceIdentity;
        }

        /// <summary>
        /// Recomputes the UI without running Populate, so IsDeveloper and the soft devices stay as
        /// they were. The ownership branch in ConfigureUi still takes precedence, and the next
        /// Update resets OwnedByOther from the bridge device.
        /// </summary>
        public void SetAlreadyOwned()
        {
            OwnedByOther = true;
            ConfigureUi();
        }

        /// <summary>
        /// Uses the first soft device whose name matches and returns its versions in public,
        /// vetting, private order; an unknown name gives an empty list.
        /// </summary>
        public List<DdiSoftDeviceVersion> GetVersions(string softDeviceName)
        {
            var vers = new List<DdiSoftDeviceVersion>();

            DdiSoftDevice sd = null;
            foreach (var p in SoftDevices)
            {
                if (p.Name == softDeviceName)
                {
                    sd = p;
                    break;
                }
            }

            if (sd != null)
            {
                    if (sd.HasPublicVersion)
                        vers.Add(sd.PublicVersion);

                    if (sd.HasVettingVersion)
                        vers.Add(sd.VettingVersion);

                    if (sd.HasPrivateVersion)
                        vers.Add(sd.PrivateVersion);
            }

            return vers;
        }
    }
}
