/*
 * Holds one device binding's title, key, device choices and current selection for display. Each
 * setter raises a change notice under its property name, and SetSelected picks the selection by id
 * from the current device list.
 */
using Talratix.Model;
using System.Collections.Generic;

namespace Talratix.ViewModel
{ 
    internal class DeviceBindingViewModel : BaseViewModel
    {
        private string title;
        private string key;
        private string selectedDevice;
        private List<string> devices;

        public string IconUrl { get; set; }
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
                OnPropertyChanged("Key");
            }
        }

        public string SelectedDevice
        {
            get
            {
                return selectedDevice;
            }
            set
            {
                selectedDevice = value;
                OnPropertyChanged("SelectedDevice");
            }
        }

        public List<string> Devices
        {
            get
            {
                return devices;
            }
            set
            {
                devices = value;
                OnPropertyChanged("Devices");
            }
        }

        /// <summary>
        /// Devices must be set first. The first entry exactly equal to id is selected; with no
        /// match, the selection stays as it was and no notice is raised.
        /// </summary>
        public void SetSelected(string id)
        {
            foreach (var d in devices)
            {
                if (d == id)
                {
                    SelectedDevice = d;
                    OnPropertyChanged("SetSelected");
                    return;
                }
            }
        }
    }
}
