/*
 * Backs a device's settings page. It loads the device detail and the device's entry in the home
 * device list, then derives owner-only flags, the version label and the list of available
 * versions. It also collects the home apps linked to the device. FetchDevice is the single load
 * path for init, refresh and rename handling, and it ends with a blanket property change so every
 * computed property is re-read. While observing, it listens only to the home device list and
 * reloads when this device is replaced under a new name. It also offers an adapter reset and a
 * filter of the bound apps that the user owns.
 */
using Talratix.Model;
using static Talratix.DataModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Talratix.Cloud;
using System.Threading;

namespace Talratix.ViewModel
{
    internal class DeviceDetailSettingsViewModel: ConnectedViewModel, IDataCollectionChangedHandler<HomeDevice>,
                                                  IDeleteDeviceInterface
    {
        public bool ShowTransferOwnership
        {
            get
            {
                // Needs ownership, a loaded Device, and a protocol configuration for the device's
                // protocol that allows transfers.
                return IsOwner && Device != null &&
                    ProtocolConfig.For(Device.ProtocolId).AllowOwnershipTransfer;
            }
        }

        /// <summary>
        /// Decided from the cached home device entry, not from Device, so it depends on FetchDevice
        /// having set homeDevice.
        /// </summary>
        public bool IsOwner => homeDevice?.Owner.Username == AppContext.CurrentUserUsername;
        /// <summary>
        /// For an owner exactly one of ShowUpdate and ShowVersion is true. For example, a
        /// production version that is not latest shows the update, while a development version
        /// shows the version.
        /// </summary>
        public bool ShowUpdate => IsOwner && !CurrentVersion.IsLatest &&
            CurrentVersion.ReleaseStatus != "development";
        public bool ShowVersion => IsOwner && (CurrentVersion.IsLatest ||
            CurrentVersion.ReleaseStatus == "development");
        public bool CanIssue => IsOwner;

        public string DeviceOwnerName
        {
            get { return deviceOwnerName; }
            set { deviceOwnerName = value; OnPropertyChanged(nameof(DeviceOwnerName)); }
        }
        private string deviceOwnerName;

        public bool NotificationsEnabled
        {
            get { return notificationsEnabled; }
            set { notificationsEnabled = value; OnPropertyChanged(nameof(NotificationsEnabled)); }
        }
        private bool notificationsEnabled;

        public string Version
        {
            get {
                // A production current version is compared with the first production entry: equal
                // versions give the up-to-date label with the version number, different ones give
                // the update-available label. Any other case shows the raw version string, which
                // is null before loading.
                if (LatestProductionVersion != null && CurrentVersion?.ReleaseStatus == "production")
                {
                    if (LatestProductionVersion.Version == CurrentVersion.Version)
                        return I18N.Format(I18N.DdsVersionUpToDateLabel, CurrentVersion.Version);
                    else
                        return I18N.String(I18N.DdsVersionUpdateAvailableLabel);
                }
                else
                    return CurrentVersion?.Version;
            }
        }

        public ObservableCollection<VersionViewModel> AvailableVersions { get; } 
            = new ObservableCollection<VersionViewModel>();
        public ObservableCollection<DashboardAppViewModel> BoundProcesses { get; private set; }
            = new ObservableCollection<DashboardAppViewModel>();

        public VersionViewModel CurrentVersion
        {
            get { return currentVersion; }
            set { currentVersion = value; OnPropertyChanged(nameof(CurrentVersion)); OnPropertyChanged(nameof(Version)); }
        }
        private VersionViewModel currentVersion;

        private VersionViewModel LatestProductionVersion
        {
            // Takes the first production entry in list order, which is the order of
            // Device.AvailableVersions as rebuilt in FetchDevice.
            get { return System.Linq.Enumerable.FirstOrDefault(AvailableVersions, v => v.ReleaseStatus == "production"); }
        }

        public bool HasConfig
        {
            get { return IsOwner && Device != null && Device.SoftPanel.ShowConfigService; }
        }

        public bool UpdatingDevice
        {
            get { return updatingDevice; }
            set { updatingDevice = value; OnPropertyChanged(nameof(UpdatingDevice)); }
        }
        private bool updatingDevice;

        public bool IsPublishedVersion
        {
            get {
                return homeDevice?.ReleaseStatus == "production" || homeDevice?.ReleaseStatus == "experimental";
            }
        }

        public bool IsProductionVersion
        {
            get { return homeDevice?.ReleaseStatus == "production"; }
        }

        public bool HasDevelopmentVersion
        {
            get {
                // True when any entry in AvailableVersions has development status.
                var devVersions = System.Linq.Enumerable.Where(AvailableVersions, v => v.ReleaseStatus == "development");
                return System.Linq.Enumerable.FirstOrDefault(devVersions) != null;
            }
        }

        public bool CanTransferOwnership
        {
            get { return homeDevice?.ReleaseStatus == "production"; }
        }

        public int SharesCount
        {
            get { return sharesCount; }
            set { sharesCount = value; OnPropertyChanged(nameof(SharesCount)); }
        }
        private int sharesCount;

        public HomeDeviceDetail Device
        {
            get { return device; }
            private set
            {
                device = value;
                // Notifications count as enabled only when all four settings (mobile and email,
                // for access requests and for alerts) are on.
                NotificationsEnabled = Device.NotificationSettings.MobileAccessRequests &&
                    Device.NotificationSettings.EmailAccessRequests &&
                    Device.NotificationSettings.MobileAlerts &&
                    Device.NotificationSettings.EmailAlerts;
                // The blanket change fires before FetchDevice updates homeDevice and the other
                // fields, which is why FetchDevice raises it again at the end.
                OnPropertyChanged(string.Empty);
            }
        }
        private HomeDeviceDetail device;

        public string Name { get; private set; }
        public string OwnerUsername
        {
            get { return ownerUsername; }
        }
        public string DeviceName { get { return Name; } }
        public string ReleaseStatus { get { return homeDevice == null ? string.Empty : homeDevice.ReleaseStatus; } }
        public string SoftDeviceName { get { return homeDevice == null ? string.Empty : homeDevice.SoftDeviceName; } }

        private HomeDevice homeDevice;
        private string ownerUsername;

        public DeviceDetailSettingsViewModel(string name, string ownerName)
        {
            Name = name;
            ownerUsername = ownerName;
        }

        private async System.Threading.Tasks.Task<bool> FetchDevice(CancellationToken cancellationToken, bool invalidate = false)
        {
            var result = await DataBroker.GetHomeDeviceDetailAsync(Name, ownerUsername, DefaultErrorHandler, cancellationToken,
                                                                    invalidate: invalidate);
            if (!result.Succeeded)
                return false;

            Device = result.Data;
            // Read from the cache after the detail fetch; IsOwner, ReleaseStatus and the other
            // release checks all depend on this entry.
            homeDevice = CloudCache.GetHomeDevice(Name, ownerUsername);
            DeviceOwnerName = Util.GetPublicUserDisplayName(Device.Owner.FullName, "");
            SharesCount = Device.Shares.Count;
            CurrentVersion = new VersionViewModel(Device.CurrentVersion, false);
            // The version list is rebuilt only for owners; for non-owners AvailableVersions keeps
            // whatever it held before.
            if (IsOwner)
            {
                AvailableVersions.Clear();
                var found = false;
                foreach (var version in Device.AvailableVersions)
                {
                    var vs = VersionViewModel.Construct(version, CurrentVersion.DeviceVersion);
                    // Each listed version is marked latest unless it is a development build.
                    vs.IsLatest = version.ReleaseStatus != "development";
                    AvailableVersions.Add(vs);
                    // The current version is not latest when another entry has the same release
                    // status but a different version. For example, a current production 1.2
                    // alongside a production 1.3 gives IsLatest false; with no such entry it is
                    // set to true.
                    if (vs.ReleaseStatus == CurrentVersion.ReleaseStatus && vs.Version != CurrentVersion.Version)
                    {
                        found = true;
                        CurrentVersion.IsLatest = false;
                    }
                }

                if (!found)
                    CurrentVersion.IsLatest = true;
           }

            // Bound apps are rebuilt from the cached app list, keeping each app with at least one
            // device link that CompareForLink matches to this device's name and owner.
            var apps = CloudCache.GetHomeAppList();
            BoundProcesses.Clear();
            foreach (var app in apps)
            {
                if (System.Linq.Enumerable.Any(System.Linq.Enumerable.Where(app.DeviceLinks, d =>
                        HomeDevice.CompareForLink(d.LinkedDeviceName, DeviceName, d.LinkedDeviceOwnerName, OwnerUsername))))
                    BoundProcesses.Add(new DashboardAppViewModel(app, DefaultErrorHandler));
            }

            // Re-notifies every property, now that homeDevice, the versions and the bound apps are
            // all updated.
            OnPropertyChanged(string.Empty);
            return true;
        }

        protected override async System.Threading.Tasks.Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            return await FetchDevice(cancellationToken);
        }

        protected override async System.Threading.Tasks.Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchDevice(cancellationToken, invalidate: force);
        }

        protected override System.Threading.Tasks.Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            return System.Threading.Tasks.Task.FromResult(true);
        }

        protected override System.Threading.Tasks.Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return System.Threading.Tasks.Task.FromResult(true);
        }

        #region IDataCollectionChangedHandler

        public void ItemAdded(HomeDevice item, int index)
        {
            // do nothing
        }

        public void ItemRemoved(HomeDevice item, int index)
        {
            // do nothing
        }

        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            // Only a replacement of this device, matched by its old name and owner, reloads it
            // under the new name with the event token.
            if (oldItem.Name == Name && oldItem.Owner.Username == ownerUsername)
            {
                // reload everything
                Name = newItem.Name;
                await FetchDevice(EventToken);
            }
        }

        public void CollectionSet(List<HomeDevice> items)
        {
            // do nothing
        }
        #endregion // IDataCollectionChangedHandler

        #region IDeleteDeviceInterface

        public async System.Threading.Tasks.Task<bool> ResetAdapterAsync(CancellationToken ctoken)
        {
            // Addresses the device by Name and owner, so it works without a loaded Device.
            var result = await DataBroker.ResetDeviceAsync(Name, ownerUsername,
                                                    DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        #endregion

        #region IShareDeviceInterface

        public void PrepareForShare()
        {

        }

        public List<DashboardAppViewModel> GetMyBoundApps()
        {
            var boundApps = new List<DashboardAppViewModel>();
            // Keeps only the bound apps whose IsOwner is true, in BoundProcesses order; the result
            // is empty before any load.
            foreach (var ba in BoundProcesses)
            {
                if (ba.IsOwner)
                    boundApps.Add(ba);
            }
            return boundApps;
        }

        #endregion
    }
}
