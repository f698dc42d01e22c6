/*
 * Loads and edits the four notification toggles of one home device, identified by name and owner:
 * email and mobile, each for alerts and for access requests. Init and refresh both fetch the
 * device detail under an async lock and copy its notification settings into the bindable flags.
 * SaveSettingsAsync writes the flags back into that same settings object and sends it, so a fetch
 * must have succeeded first. While observing, the view model listens to the cached home device
 * list. When this device is replaced there, it adopts the new name and fetches again, which keeps
 * it working across a rename.
 */
using Nito.AsyncEx;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Talratix.Cloud;
using Talratix.Model;

namespace Talratix.ViewModel
{
    internal class DeviceDetailNotificationViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeDevice>
    {  
        private bool emailAlerts;
        private bool mobileAlerts;
        private bool emailAccessRequests;
        private bool mobileAccessRequests;

        public bool EmailAlerts { get => emailAlerts; set { emailAlerts = value; OnPropertyChanged("EmailAlerts"); } }
        public bool MobileAlerts { get => mobileAlerts; set { mobileAlerts = value; OnPropertyChanged("MobileAlerts"); } }
        public bool EmailAccessRequests { get => emailAccessRequests; set { emailAccessRequests = value; OnPropertyChanged("EmailAccessRequests"); } }
        public bool MobileAccessRequests { get => mobileAccessRequests; set { mobileAccessRequests = value; OnPropertyChanged("MobileAccessRequests"); } }

        private string name;
        private string ownerUsername;

        private DeviceNotificationSettings settings;
        /// <summary>
        /// Token from the constructor, used for refetches triggered by list events, which carry no
        /// token of their own.
        /// </summary>
        private CancellationToken eventToken;

        public DeviceDetailNotificationViewModel(string name, string ownerName, CancellationToken ctoken)
        {
            this.name = name;
            this.ownerUsername = ownerName;
            this.eventToken = ctoken;
        }

        /// <summary>
        /// Serializes fetches so that init, refresh and event-driven refetches cannot interleave
        /// their writes to settings and the flags.
        /// </summary>
        private AsyncLock FetchDeviceLock = new AsyncLock();
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchDeviceAsync(cancellationToken);
        }
        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchDeviceAsync(cancellationToken, force);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            return base.StartObservingInternalAsync(cancellationToken);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken);
        }

        private async Task<bool> FetchDeviceAsync(CancellationToken cancellationToken, bool force = false)
        {
            using (var releaser = await FetchDeviceLock.LockAsync())
            {
                var deviceList = await DataBroker.GetHomeDeviceDetailAsync(name, ownerUsername, DefaultErrorHandler, cancellationToken, force);
                if (deviceList.Succeeded)
                {
                    settings = deviceList.Data.NotificationSettings;
                    EmailAlerts = Util.BoolOrTrue(settings.EmailAlerts);
                    MobileAlerts = Util.BoolOrTrue(settings.MobileAlerts);
                    EmailAccessRequests = Util.BoolOrTrue(settings.EmailAccessRequests);
                    MobileAccessRequests = Util.BoolOrTrue(settings.MobileAccessRequests);
                }

                // On failure the flags keep their previous values and false is returned.
                return deviceList.Succeeded;
            }
        }

        public async Task<AsyncResult> SaveSettingsAsync(CancellationToken ctoken)
        {
            // Writes into the settings object kept from the last successful fetch, so fields not
            // shown here are sent back unchanged.
            settings.EmailAccessRequests = EmailAccessRequests;
            settings.MobileAccessRequests = MobileAccessRequests;
            settings.EmailAlerts = EmailAlerts;
            settings.MobileAlerts = MobileAlerts;

            // Success or failure is returned together with ErrorDetails.
            return new AsyncResult((await DataBroker.ChangeDeviceNotificationsAsync(name, ownerUsername, settings, DefaultErrorHandler, ctoken)).Succeeded, ErrorDetails);
        }

        /// <summary>
        /// Only replacements are acted on; additions, removals and full resets do nothing here.
        /// </summary>
        public void ItemAdded(HomeDevice item, int index)
        {
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
        }

        /// <summary>
        /// Matching uses the old item's name and owner, because name still holds the value from
        /// before the rename. Being async void, the refetch is not awaited by the list and its
        /// result is ignored.
        /// </summary>
        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            if (oldItem.Name == name && oldItem.Owner.Username == ownerUsername)
            {
                name = newItem.Name;
                await FetchDeviceAsync(eventToken);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
        }
    }
}
