/*
 * Builds the choices for linking a home device link to one of the user's devices and picks the
 * initial selection. The constructor copies display fields from the HomeDeviceLink, puts a
 * non-device entry first, and appends the visible cached devices whose SoftDeviceName matches. It
 * then resolves SelectedDevice from the link's linked device name and owner. When the linked
 * device is not among the matches, an extra entry is appended so the current link still shows.
 */
using GalaSoft.MvvmLight;
using Talratix.Droid;
using Talratix.Model;
using Serilog;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.ViewModel
{
    internal class DeviceLinkViewModel : BaseViewModel
    {
        public string DeviceDefIconUrl { get; }
        public string Name { get; }
        public string DefName { get; }
        public string DefReleaseStatus { get; }
        public string Desc { get; }

        /// <summary>
        /// These are exact, case-sensitive matches; any other release status leaves both
        /// IsEarlyAccess and IsProduction false.
        /// </summary>
        public bool IsEarlyAccess => DefReleaseStatus == "experimental";
        public bool IsProduction => DefReleaseStatus == "production";

        internal HomeDeviceLink Link;
        private DeviceLinkItem selectedDevice;

        public DeviceLinkItem SelectedDevice
        {
            get => selectedDevice;
            // A null value is logged and ignored, so the previous selection stays in place.
            set
            {
                if (value == null)
                {
                    Log.Debug("LinkDevicesViewModel got a null SelectedDevice.");
                    return;
                }
                selectedDevice = value;
            }
        }

        public List<DeviceLinkItem> Devices { get; } = new List<DeviceLinkItem>();

        /// <summary>
        /// One row in Devices. IsDevice is false only for the leading entry, which stands for no
        /// device.
        /// </summary>
        internal class DeviceLinkItem
        {
            public string DisplayValue { get; set; }
            public string DeviceName { get; set; }
            internal string OwnerName { get; set; }
            public bool IsDevice { get; set; }
        }

        public DeviceLinkViewModel(HomeDeviceLink link)
        {
            Link = link;
            DeviceDefIconUrl = link.Icon;
            Name = link.LinkName;
            DefName = link.SoftDeviceName;
            DefReleaseStatus = link.ReleaseStatus;
            Desc = link.Description;

            // Index 0 is always this non-device entry. Its title reads as no-link when nothing is
            // linked and as unlink otherwise, and it has no DeviceName or OwnerName.
            Devices.Add(new DeviceLinkItem
            {
                DisplayValue = string.IsNullOrEmpty(link.LinkedDeviceName) ? I18N.String(I18N.DlcNoLinkItemTitle) : 
                    I18N.String(I18N.DlcUnlinkItemTitle),
                IsDevice = false
            });

            var deviceList = CloudCache.GetHomeDeviceList();
            foreach (var d in deviceList)
            {
                if (d.SoftDeviceName == DefName && d.VisibleToUser)
                {
                    var devItem = new DeviceLinkItem
                    {
                        DisplayValue = d.DisplayName,
                        DeviceName = d.Name,
                        OwnerName = d.Owner.Username,
                        IsDevice = true
                    };
                    Devices.Add(devItem);
                    if (link.LinkedDeviceName == d.Name)
                    {
                        SelectedDevice = devItem;
                    }
                }
            }

            // When the link names no device, the leading entry is selected whatever the loop above
            // chose.
            if (string.IsNullOrEmpty(link.LinkedDeviceName))
            {
                SelectedDevice = Devices[0];
            }
            else
            {
                // Matching goes through HomeDevice.CompareForLink with both name and owner. Every
                // Devices entry is tested, the leading one included, and the first match wins.
                var result = Devices.Where(d => 
                    HomeDevice.CompareForLink(d.DeviceName, link.LinkedDeviceName, d.OwnerName,
                        link.LinkedDeviceOwnerName));
                var deviceLinkItems = result as DeviceLinkItem[] ?? result.ToArray();
                if (!deviceLinkItems.Any())
                {
                    // No entry matched, so the linked device is kept visible as an access-removed
                    // entry. It carries the link's own name and owner and becomes the selection.
                    var devItem = new DeviceLinkItem
                    {
                        DisplayValue = I18N.String(I18N.AdpDeviceAccessRemoved),
                        DeviceName = link.LinkedDeviceName,
                        OwnerName = link.LinkedDeviceOwnerName,
                        IsDevice = true
                    };
                    Devices.Add(devItem);
                    SelectedDevice = devItem;
                }
                else
                {
                    SelectedDevice = deviceLinkItems.FirstOrDefault();
                }
            }
        }
    }
}
