/*
 * Wraps either a home device or a discovered device as one selectable list entry. It copies the
 * device name and a localized source label. Only the device property matching the constructor used
 * is set; the other stays null.
 */
using Talratix.Model;

namespace Talratix
{
    class SdeCreationDeviceVM : BaseObservable
    {
        public HomeDevice HomeDevice { get; private set; }
        public bool IsFromHome => HomeDevice != null;

        public DdiDevice DiscoveredDevice { get; private set; }
        public bool IsFromDiscovered => DiscoveredDevice != null;

        public string Name { get; private set; }
        public string Source { get; private set; }

        /// <summary>
        /// Only discovered devices flagged as developer get the maker-mode note. Home devices and
        /// all other discovered devices show an empty string.
        /// </summary>
        public string NoteText
        {
            get
            {
                if (IsFromDiscovered && DiscoveredDevice.IsDeveloper)
                {
                    return I18N.String(I18N.DdiMakerMode);
                }
                return string.Empty;
            }
        }

        public SdeCreationDeviceVM(HomeDevice device)
        { 
            HomeDevice = device;
            Name = device.Name;
            Source = I18N.String(I18N.SdeCreationSelectDeviceSourceHome);
        }

        public SdeCreationDeviceVM(DdiDevice device)
        {
            DiscoveredDevice = device;
            Name = device.Name;
            Source = I18N.String(I18N.SdeCreationSelectDeviceSourceDiscovered);
        }
    }
}
