/*
 * Shows one app-to-device link in one of three states. An unbound link shows its own name and
 * icon. A link bound to a visible device shows that device's name, icon, health and availability
 * window. A link whose bound device is missing or not visible shows access-removed text. SetDevice
 * chooses the initial state, and UpdateDevice, AddDevice and RemoveDevice move between states as
 * devices change.
 */
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class DashboardDeviceLinkViewModel : BaseViewModel
    {
        HomeDeviceLink link;
        bool linkedAppOwnedByCurrentUser;

        public string Name { get; private set; }
        public DeviceHealth Health { get; private set; }
        public bool HasDevice { get; private set; }
        public string Icon { get; private set; }
        public bool InUseByMany { get; private set; }
        public long AvailableStartTime { get; private set; }
        public long AvailableEndTime { get; private set; }

        public DashboardDeviceLinkViewModel(HomeDeviceLink link, bool isOwned)
        {
            linkedAppOwnedByCurrentUser = isOwned;
            SetDevice(link);
        }

        public void UpdateDevice(HomeDevice oldDevice, HomeDevice newDevice)
        {
                
            if (DeviceMatches(oldDevice))
            {
                if (!AddDevice(newDevice))
                    ClearDevice();

                OnAllPropertiesChanged();
            }
        }
        /// <summary>
        /// Used when the bound device can't be shown; HasDevice is left as it was.
        /// </summary>
        private void ClearDevice()
        {
            Name = I18N.String(I18N.AdpDeviceAccessRemoved);
            Icon = link.Icon;
            InUseByMany = false;
            Health = DeviceHealth.UNKNOWN;
            AvailableStartTime = 0L;
            AvailableEndTime = 0L;
        }

        public void RemoveDevice(HomeDevice device)
        {

            // Matches by CompareForLink alone, without the visibility check that DeviceMatches
            // adds.
            if (device.CompareForLink(link))
            {
                ClearDevice();
                OnAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Returns false without changing anything when the device doesn't match, so callers can
        /// fall back to ClearDevice.
        /// </summary>
        public bool AddDevice(HomeDevice device)
        {
            if (DeviceMatches(device))
            {
                Name = device.DisplayName;
                Health = device.Health;
                HasDevice = true;
                Icon = device.IconUri;

                // Example: NumInUse 2 gives true, 1 gives false.
                InUseByMany = device.NumInUse > 1;

                AvailableStartTime = device.HealthCountdownStart;
                AvailableEndTime = device.HealthCountdownEnd;
                OnAllPropertiesChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A device counts only if it is non-null, tied to this link, and visible given whether the
        /// linking app belongs to the current user.
        /// </summary>
        private bool DeviceMatches(HomeDevice device)
        {
            return device != null && device.CompareForLink(link) && device.VisibleToUserApp(this.linkedAppOwnedByCurrentUser);
        }

        internal void SetDevice(HomeDeviceLink link)
        {
            this.link = link;

            if (string.IsNullOrEmpty(link.LinkedDeviceName))
            {
                Name = link.LinkName;
                Icon = link.Icon;
                HasDevice = false;
                AvailableStartTime = 0L;
                AvailableEndTime = 0L;
            }
            else 
            {
                // Looks up the bound device by name and owner; if it is absent or not visible, the
                // access-removed state is shown.
                var device = AppContext.DataModel.GetHomeDeviceForAppLink(link.LinkedDeviceName, link.LinkedDeviceOwnerName);
                if (!AddDevice(device))
                    ClearDevice();
            }
            OnAllPropertiesChanged();
        }
    }
}
