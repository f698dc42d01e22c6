using Android.Views;
using Talratix.Model;
using Talratix.ViewModel;
using Newtonsoft.Json.Linq;


namespace Talratix
{
    // Represents a managed ("owned," in the bridge) device present on a controller,
    // either Insteon, Z-Wave, or Hue.
    internal sealed class ControllerManagedDevice : BaseObservable
    {
        private const string DiscoveryIdKey = "discoveryId";
        private const string HwIdKey = "hwId";
        private const string DisplayNameKey = "displayName";
        private const string AttrsKey = "attrs";
        private const string OwnershipStatusKey = "ownershipStatus";

        /// <summary>
        /// Missing keys give an empty DiscoveryId and Name, and a null HwId.
        /// </summary>
        public readonly string DiscoveryId; // String to use internally; corresponds to JSON discoveryId
        public readonly JToken HwId; // Value to pass to the bridge when conversing about this device
        public string Name { get; private set; }
        public bool HasEncryptionMode { get; set; }

        private bool isEncrypted;
        public bool IsEncrypted
        {
            get
            {
                return isEncrypted;
            }
            set
            {
                isEncrypted = value;
                OnPropertyChanged("IsEncrypted");
            }
        }

        public string ProtocolId { get; }
        public bool IsDead { get; set; }
        public bool IsPartial { get; set; }
        // Note that even in the current bridge model, we don't know if the user has
        // the device in his/her profile, but we _do_ know if someone has the device in a
        // group that the current user _might_ have access to. If this is true,
        // we use the phrase "Connected by other people" rather than "Not added" in the UI.
        private bool ownedByOthers { get; set; }
        public bool OwnedByCurrentUser { get; }
        public bool CurrentUserHasPermit { get; set; }

        public string AddedByCurrentUserString
        {
            get
            {
                // The permit check comes first so a permitted device never shows as owned by
                // others.
                if (CurrentUserHasPermit)
                {
                    return I18N.String(I18N.McdCurrentUserHasPermit);
                }

                if (ownedByOthers)
                {
                    return I18N.String(I18N.McdOwnedByOther);
                }

                return I18N.String(I18N.McdNotYetAdded);
            }
        }

        public bool HasRemoveColumn
        {
            get
            {
                return ProtocolConfig.For(ProtocolId).Controllers.SupportsRemove;
            }
        }

        public ManageControllerDevicesViewModel Parent { get; }

        public ControllerManagedDevice(JObject json, string protocolId, bool hasEncryptionMode, ManageControllerDevicesViewModel parent)
        {
            ProtocolId = protocolId;
            Parent = parent;

            DiscoveryId = json.StringOrEmpty(DiscoveryIdKey);
            HwId = json[HwIdKey];
            Name = json.StringOrEmpty(DisplayNameKey);

            string ownershipStatusString = json.StringOrEmpty(OwnershipStatusKey);
            // Any status other than the two known strings leaves the device owned by nobody known.
            if (!string.IsNullOrEmpty(ownershipStatusString))
            {
                if ("ownedByYou".Equals(ownershipStatusString))
                {
                    OwnedByCurrentUser = true;
                }
                else if ("ownedByOther".Equals(ownershipStatusString))
                {
                    ownedByOthers = true;
                }
            }

            HasEncryptionMode = hasEncryptionMode;
            // Owners start with a permit; callers may later set CurrentUserHasPermit for devices
            // owned by others.
            CurrentUserHasPermit = OwnedByCurrentUser;

            JToken ja = json[AttrsKey];
            if (ja != null)
            {
                // Each flag is read only if present; a present value that is not a boolean throws
                // on the cast.
                if (ja[HomeDevice.AttrEncryptedKey] != null)
                {
                    IsEncrypted = (bool)ja[HomeDevice.AttrEncryptedKey];
                }
                if (ja[HomeDevice.AttrFailedKey] != null)
                {
                    IsDead = (bool)ja[HomeDevice.AttrFailedKey];
                }
                if (ja[HomeDevice.AttrPartialKey] != null)
                {
                    IsPartial = (bool)ja[HomeDevice.AttrPartialKey];
                }
            }
        }
    }
}
