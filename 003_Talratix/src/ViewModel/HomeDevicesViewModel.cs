/*
 * Mirrors the visible devices of the cached home device list as DashboardDeviceViewModel entries
 * in DeviceList. A full rebuild happens on refresh, on start of observing, and when the cache
 * replaces its whole collection. Single adds, removes and replacements from the cache listener are
 * applied in place. Each new device view model's InitAsync is started but not awaited, so
 * DeviceList can show entries that are still loading.
 */
using Talratix.Cloud;
using static Talratix.DataModel;
using Talratix.Droid;
using Talratix.Model;
using GalaSoft.MvvmLight;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

namespace Talratix.ViewModel
{
    internal class HomeDevicesViewModel : ConnectedViewModel, IDataCollectionChangedHandler<HomeDevice>
    {
        public ObservableCollection<BaseViewModel> DeviceList { get; } = new ObservableCollection<BaseViewModel>();

        private bool loaded = false;
        public bool Loaded
        {
            get => loaded;
            private set { loaded = value; OnPropertyChanged(nameof(Loaded)); }
        }

        /// <summary>
        /// Set only during init, and only when both the device refresh and the app profile request
        /// succeed with data.
        /// </summary>
        public bool HasNonDefaultDevices { get; private set; }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            Loaded = false;
            // The profile request starts before the synchronous device refresh and is awaited
            // after it. DeviceList is therefore already filled when HasNonDefaultDevices inspects
            // it.
            var appProfileRequest = DataBroker.GetAppProfileAsync(DefaultErrorHandler, cancellationToken);
            var refreshResult = await RefreshInternalAsync(cancellationToken, false);
            var profile = await appProfileRequest;
            if (refreshResult && profile.Succeeded && profile.Data != null)
            {
                HasNonDefaultDevices = profile.Data.HasNonDefaultDevices(DeviceList);
            }

            return refreshResult;
        }

        /// <summary>
        /// Reports success unconditionally; force does not change what RefreshDevices reads.
        /// </summary>
        protected override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            RefreshDevices(cancellationToken);
            return Task.FromResult(true);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeDeviceList(this);
            RefreshDevices(cancellationToken);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeDeviceList(this);
            return Task.FromResult(true);
        }

        /// <summary>
        /// A null cache list returns early and leaves DeviceList and Loaded untouched. An empty
        /// list clears DeviceList and still sets Loaded true. Hidden devices get no entry.
        /// </summary>
        public void RefreshDevices(CancellationToken cancellationToken)
        {
            var deviceList = CloudCache.GetHomeDeviceList();

            if (deviceList == null)
            {
                return;
            }

            DeviceList.Clear();

            if (deviceList.Count > 0)
            {
                var tasks = new List<Task<bool>>();
                foreach (var device in deviceList)
                {
                    if (device.VisibleToUser)
                    {
                        var deviceViewModel = new DashboardDeviceViewModel(device, DefaultErrorHandler);
                        tasks.Add(deviceViewModel.InitAsync(cancellationToken));
                        DeviceList.Add(deviceViewModel);
                    }
                }
                // The collected init tasks are awaited together in the background, and their
                // results are not read.
                FireInitsAsync(tasks);
            }

            Loaded = true;
        }

        public void ItemAdded(HomeDevice item, int index)
        {
            if (item.VisibleToUser)
            {
                var vm = new DashboardDeviceViewModel(item, DefaultErrorHandler);
                vm.InitAsync(EventToken).FireAndForget();
                // The cache index counts hidden devices too, so only visible devices before it
                // are counted to find the position in DeviceList.
                var cached = CloudCache.GetHomeDeviceList();
                // Example: cache [A visible, B hidden, C visible] with the new device at index 3
                // gives a Take(3) visible count of 2, so the device is inserted at DeviceList
                // position 2. Math.Min keeps the position within range.
                var position = cached == null ? DeviceList.Count : cached.Take(index).Count(d => d.VisibleToUser);
                DeviceList.Insert(Math.Min(position, DeviceList.Count), vm);
            }
        }

        /// <summary>
        /// Devices are matched by Name and owner Username, and only the first match is removed. A
        /// hidden device has no entry, so nothing changes.
        /// </summary>
        public void ItemRemoved(HomeDevice item, int index)
        {
            var resultCollection = DeviceList.Where((d) => d is DashboardDeviceViewModel dashboard
                    && dashboard.Device.Name == item.Name
                    && dashboard.Device.Owner.Username == item.Owner.Username);

            var resultList = resultCollection as IList<BaseViewModel> ?? resultCollection.ToList();
            if (resultList.Any())
            {
                DeviceList.Remove(resultList.First());
            }
        }

        /// <summary>
        /// Entries are matched by the old item's name and owner. With no entry and the new item
        /// visible, a view model is appended at the end rather than at index. With an entry and the
        /// new item hidden, the entry is removed. With an entry and the new item still visible, its
        /// Device is swapped in place.
        /// </summary>
        public void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            var resultCollection = DeviceList.Where((d) => d is DashboardDeviceViewModel dashboard
                && dashboard.Device.Name == oldItem.Name
                && dashboard.Device.Owner.Username == oldItem.Owner.Username);

            var resultList = resultCollection as IList<BaseViewModel> ?? resultCollection.ToList();
            if (!resultList.Any() && newItem.VisibleToUser)
            {
                var vm = new DashboardDeviceViewModel(newItem, DefaultErrorHandler);
                vm.InitAsync(EventToken).FireAndForget();
                DeviceList.Add(vm);
            }
            else if (resultList.Any() && !newItem.VisibleToUser)
            {
                DeviceList.Remove(resultList.First());
            }
            else if (resultList.Any())
            {
                ((DashboardDeviceViewModel)resultList.First()).Device = newItem;
            }
        }

        /// <summary>
        /// A reset of the cached collection rebuilds DeviceList from the cache rather than from
        /// items.
        /// </summary>
        public void CollectionSet(List<HomeDevice> items)
        {
            RefreshDevices(EventToken);
        }

        private static async void FireInitsAsync(IEnumerable<Task<bool>> tasks)
        {
            await Task.WhenAll(tasks);
        }
    }
}
