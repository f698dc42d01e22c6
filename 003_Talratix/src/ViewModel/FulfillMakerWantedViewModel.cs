/*
 * View model for answering a maker-wanted request with one of the current user's own published
 * production devices. Init loads the user's published device list, paging until no more items
 * come, and keeps only production ShowroomDeviceViewModel entries. Selecting a device enables the
 * primary button; ChooseDevice moves the title and button text to the fulfill step;
 * FulfillRequestAsync then sends the request name and the selected device's title through
 * DataBroker. SelectedDevice must be set before FulfillRequestAsync, which reads its Title.
 */
using Talratix.Model;
using Nito.AsyncEx.Synchronous;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class FulfillMakerWantedViewModel : ConnectedViewModel
    {
        const string userPublishedDevicesListName = "Published SoftDevices";
        public string ChosenDeviceName { get; private set; } = string.Empty;
        readonly ObservableCollection<ShowroomDeviceViewModel> publishedDeviceDefinitions = new ObservableCollection<ShowroomDeviceViewModel>();
        public ObservableCollection<ShowroomDeviceViewModel> PublishedDeviceDefinitions { get { return publishedDeviceDefinitions; } }
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Cleared first so a repeated init does not duplicate entries.
            this.PublishedDeviceDefinitions.Clear();
            var devices = new ShowroomListViewModel(userPublishedDevicesListName, false, true, AppContext.CurrentUserUsername, null, null, DefaultErrorHandler);
            await devices.InitAsync(cancellationToken);
            int? itemsToFetch;
            // FetchMoreItemsAsync returns null or 0 when nothing remains, so this loop loads the
            // whole list before filtering; any other count means another page.
            do
            {
                itemsToFetch = await devices.FetchMoreItemsAsync(cancellationToken);
            } while (itemsToFetch.HasValue && itemsToFetch.Value != 0);
            foreach (var item in devices.ItemList)
            {
                // Non-device entries and devices that are not production releases are dropped.
                if (item is ShowroomDeviceViewModel)
                {
                    var device = item as ShowroomDeviceViewModel;
                    if (device.IsProduction)
                    {
                        PublishedDeviceDefinitions.Add(device);
                    }
                }
            }
            // Raised once after filling, in addition to the collection's own change events.
            OnPropertyChanged("PublishedDeviceDefinitions");
            return true;
        }

        public ShowroomDeviceViewModel SelectedDevice
        {
            get { return selectedDevice; }
            set
            {
                selectedDevice = value;
                // PrimaryButtonEnabled is derived from SelectedDevice, so it is re-raised whenever
                // the selection changes.
                OnPropertyChanged("PrimaryButtonEnabled");
                OnPropertyChanged("SelectedDevice");
            }
        }
        public ShowroomMakerWantedDetailViewModel MakerWantedRequest { get; private set; }

        public bool DeviceChosen
        {
            get {
                return deviceChosen;
            }
            private set
            {
                deviceChosen = value;
                OnPropertyChanged("DeviceChosen");
            }
        }

        public string PrimaryButtonText
        {
            get
            {
                return primaryButtonText;
            }
            private set
            {
                primaryButtonText = value;
                OnPropertyChanged("PrimaryButtonText");
            }
        }

        public bool PrimaryButtonEnabled => SelectedDevice != null;

        public string Title
        {
            get
            {
                return title;
            }
            private set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        ShowroomDeviceViewModel selectedDevice;
        bool deviceChosen = false;
        /// <summary>
        /// Default texts for the selection step; ChooseDevice swaps them for the fulfill-step
        /// texts.
        /// </summary>
        string primaryButtonText = I18N.String(I18N.MwFulfillPrimaryButtonDefault);
        string title = I18N.String(I18N.MwFulfillTitle);

        public FulfillMakerWantedViewModel(ShowroomMakerWantedDetailViewModel makerWantedRequest)
        {
            this.MakerWantedRequest = makerWantedRequest;
        }
        /// <summary>
        /// No live updates are needed, so starting and stopping observation just report success.
        /// </summary>
        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            return Task.FromResult(true);
        }
        /// <summary>
        /// Only switches the screen to the fulfill step; it does not check that a device is
        /// selected.
        /// </summary>
        public void ChooseDevice()
        {
            DeviceChosen = true;
            PrimaryButtonText = I18N.String(I18N.MwFulfillPrimaryButtonFulfill);
            Title = I18N.String(I18N.MwFulfillTitleFulfill);
        }
        public async Task<List<UserPublicInfo>> FulfillRequestAsync(CancellationToken ctoken)
        {
            // Requires both MakerWantedRequest and SelectedDevice to be non-null.
            var result = await DataBroker.FulfillMakerWantedAsync(MakerWantedRequest.Name, SelectedDevice.Title, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
            {
                // ChosenDeviceName is updated only on success, so it keeps its previous value when
                // the call fails.
                ChosenDeviceName = SelectedDevice.Title;
            }
            // Callers get null on failure and the returned user list on success.
            return result.Succeeded ? result.Data : null;
        }
    }
}
