/*
 * Keeps a dashboard entry for each app in the cloud cache's home app list and passes device list
 * changes on to every entry. A full rebuild happens on init, refresh, start of observation and an
 * app list reset. Single app adds, removes and replacements patch the list in place. Each new
 * entry starts its own initialization without being awaited, so entries appear before their data
 * is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Talratix.Cloud;
using Talratix.Model;
using Talratix.Message;

namespace Talratix.ViewModel
{
    class HomeAppsViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>, DataModel.IDataCollectionChangedHandler<HomeDevice>
    {
        public ObservableCollection<BaseViewModel> AppList { get; } = new ObservableCollection<BaseViewModel>();

        private bool loaded;
        public bool Loaded {
            get
            {
                return loaded;
            }

            private set
            {
                loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            // Loaded drops to false before the rebuild; RefreshApps sets it back once the cache
            // list is available.
            Loaded = false;
            return await RefreshInternalAsync(cancellationToken, false);
        }

        protected override Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force = false)
        {
            RefreshApps(cancellationToken);
            return Task.FromResult(true);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            CloudCache.StartListenHomeDeviceList(this);
            // Rebuilds right after registering, so changes made while not observing are picked up.
            RefreshApps(cancellationToken);
            return Task.FromResult(true);
        }

        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            CloudCache.StopListenHomeDeviceList(this);
            return Task.FromResult(true);
        }

        public void RefreshApps(CancellationToken cancellationToken)
        {
            var appList = CloudCache.GetHomeAppList();
            // No cached list means nothing to show yet: the old entries stay and Loaded is left as
            // it was.
            if (appList == null)
            {
                return;
            }

            AppList.Clear();
            if (appList.Count > 0)
            {
                var tasks = new List<Task<bool>>();
                foreach (var app in appList)
                {
                    var vm = new DashboardAppViewModel(app, DefaultErrorHandler);
                    tasks.Add(vm.InitAsync(cancellationToken));
                    // Each entry is added while its init is still running; the tasks are handed
                    // off so RefreshApps returns at once.
                    AppList.Add(vm);
                }
                FireInitsAsync(tasks);
            }
            // Set even when the cache list is empty.
            Loaded = true;
        }

        public void ItemAdded(HomeApp item, int index)
        {
            var vm = new DashboardAppViewModel(item, DefaultErrorHandler);
            vm.InitAsync(EventToken).FireAndForget();
            // Inserted at the cache's index, which requires AppList to follow the cache order.
            AppList.Insert(index, vm);
        }

        public void ItemRemoved(HomeApp item, int index)
        {
            // Matches by app name and owner username; only the first match is removed.
            IEnumerable<BaseViewModel> vms = AppList.Where(a => a is DashboardAppViewModel && ((DashboardAppViewModel)a).App.Name == item.Name && ((DashboardAppViewModel)a).App.Owner.Username == item.Owner.Username);

            var list = vms as IList<BaseViewModel> ?? vms.ToList();

            if (list.Any())
                AppList.Remove(list.First());
        }

        public void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            IEnumerable<BaseViewModel> vms = AppList.Where(a => a is DashboardAppViewModel && ((DashboardAppViewModel)a).App.Name == oldItem.Name && ((DashboardAppViewModel)a).App.Owner.Username == oldItem.Owner.Username);
    
            var list = vms as IList<BaseViewModel> ?? vms.ToList();

            // The matched entry gets the new app object, and the platform app then handles three
            // new-user keys for it; an unmatched replacement changes nothing.
            if (list.Any())
            {
                ((DashboardAppViewModel)list.First()).App = newItem;
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.HomeDApps2, newItem);
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.DApps3, newItem);
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.DApps4, newItem);
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
            // An app list reset is handled like a refresh and rebuilds every entry.
            RefreshApps(EventToken);
        }
        public void ItemAdded(HomeDevice item, int index)
        {
            // Each entry is cast to DashboardAppViewModel, which holds because only those are ever
            // added to AppList.
            foreach (var app in AppList)
            {
                ((DashboardAppViewModel)app).AddDevice(item);
            }
        }
        public void ItemRemoved(HomeDevice item, int index)
        {
            foreach (var app in AppList)
            {
                ((DashboardAppViewModel)app).RemoveDevice(item);
            }
        }
        public void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            foreach (var app in AppList)
            {
                ((DashboardAppViewModel)app).UpdateDevices(oldItem, newItem);
            }
        }
        /// <summary>
        /// Device list resets are ignored; entries only see individual device adds, removes and
        /// replacements.
        /// </summary>
        public void CollectionSet(List<HomeDevice> items)
        {
        }

        static async void FireInitsAsync(IEnumerable<Task<bool>> tasks)
        {
            // Fire the tasks and let them run to completion independently. Otherwise
            // we have an async chain the UI and connectivity monitor both might block
            // on, e.g. if using Connectivity.IsConnected.
            await Task.WhenAll(tasks);
        }
    }
}
