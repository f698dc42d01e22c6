/*
 * Backs an app's version screen. FetchAppAsync loads the app's detail and cached list entry,
 * builds the version history and latest version for production apps, and wraps the running version
 * as CurrentVersion with an update flag. Most properties are computed from LatestVersion,
 * CurrentVersion and VersionHistory, and their setters raise the dependent names so bindings
 * refresh. Stopping the app and switching it to the available version are passed to the data
 * broker. A replace in the cached app list follows a rename and triggers a refetch.
 */
using Talratix;
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    class AppDetailVersionViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>
    {
        HomeApp homeApp;
        HomeAppDetail app;
        public HomeAppDetail App
        {
            get { return app; }
            set
            {
                app = value;
                OnPropertyChanged("");
            }
        }
        public string NewVersionName { get; private set; }
        public bool ShowVersionHistory { get { return showVersionHistory; } set { showVersionHistory = value; OnPropertyChanged("ShowVersionHistory"); } }
        List<AppVersionViewModel> latestVersion;
        /// <summary>
        /// Setting the list raises every property derived from its first entry.
        /// </summary>
        public List<AppVersionViewModel> LatestVersion { get { return latestVersion; } set { latestVersion = value; OnPropertyChanged("LatestVersion"); OnPropertyChanged("LatestVersionNumber"); OnPropertyChanged("LatestVersionReleaseDate"); OnPropertyChanged("ShouldShowChangeLogSection"); OnPropertyChanged("ChangelogText"); } }
        /// <summary>
        /// Number and date come from the first entry. FetchAppAsync fills it with the available
        /// update if there is one, and otherwise with the first history entry.
        /// </summary>
        public string LatestVersionNumber { get { return LatestVersion?[0]?.Version; } }
        public string LatestVersionReleaseDate { get { return LatestVersion?[0]?.ReleaseDate; } }
        AppVersionViewModel currentVersion;
        public AppVersionViewModel CurrentVersion { get { return currentVersion; } set { currentVersion = value; OnPropertyChanged("CurrentVersion"); OnPropertyChanged("IsCurrentVersionPrivate"); OnPropertyChanged("IsCurrentVersionLatest"); OnPropertyChanged("ShouldShowChangeLogSection"); OnPropertyChanged("ChangelogText"); OnPropertyChanged("ShouldShowVersionHistorySection"); } }
        public bool IsCurrentVersionPrivate { get { return CurrentVersion?.IsDevelopment ?? false; } }
        public bool IsCurrentVersionLatest { get { return CurrentVersion?.IsLatest ?? false; } }
        /// <summary>
        /// Shown when a latest version exists and the running version is not a development one.
        /// </summary>
        public bool ShouldShowChangeLogSection { get { return LatestVersion?.Count > 0 && !IsCurrentVersionPrivate; } }
        public string ChangelogText { get { return LatestVersion?[0]?.ChangeLog; } }
        /// <summary>
        /// History is only shown with more than one entry: two versions show it, and one does not.
        /// </summary>
        public bool ShouldShowVersionHistorySection { get { return !IsCurrentVersionPrivate && VersionHistory?.Count > 1; } }
        public bool UpdateAvailable { get { return updateAvailable; } set { updateAvailable = value; OnPropertyChanged("UpdateAvailable"); } }
        /// <summary>
        /// False until a fetch has loaded homeApp. After that it follows Status being Started.
        /// </summary>
        public bool IsProcessRunning { get
            {
                if (homeApp == null)
                    return false;
                return Status == AppStatus.Started;
            } }
        /// <summary>
        /// Also raises the running and stopped names that are computed from it.
        /// </summary>
        public AppStatus Status { get { return status; } set { status = value; OnPropertyChanged("Status"); OnPropertyChanged("IsProcessStopped"); OnPropertyChanged("IsProcessRunning"); } }

        public ObservableCollection<AppVersionViewModel> VersionHistory { get; } = new ObservableCollection<AppVersionViewModel>();

        bool showVersionHistory;
        bool updateAvailable = false;
        AppStatus status = AppStatus.Stopped;
        string name;
        string ownerName;

        /// <summary>
        /// Given at construction and used by ItemReplaced, since collection callbacks receive no
        /// token.
        /// </summary>
        CancellationToken eventToken;

        public AppDetailVersionViewModel(string appName, string ownerName, CancellationToken ctoken)
        {
            this.name = appName;
            this.ownerName = ownerName;
            this.eventToken = ctoken;
        }

        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            if (!await FetchAppAsync(cancellationToken)) return false;
            OnAllPropertiesChanged();
            return true;
        }
        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchAppAsync(cancellationToken, force);
        }

        protected override Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            CloudCache.StartListenHomeAppList(this);
            // Returns true directly without calling the base implementation.
            return Task.FromResult(true);
        }
        protected override Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            CloudCache.StopListenHomeAppList(this);
            return Task.FromResult(true);
        }

        public async Task<bool> FetchAppAsync(CancellationToken cancellationToken, bool force = false)
        {
            // Uses the default error handler. On failure all state is left unchanged and false is
            // returned.
            var appD = await DataBroker.GetHomeAppDetailAsync(name, ownerName, DefaultErrorHandler, cancellationToken, force);
            if (!appD.Succeeded)
            {
                return false;
            }
            App = appD.Data;
            homeApp = CloudCache.GetHomeApp(name, ownerName);
            // Status is taken from the cached list entry, not from the detail.
            Status = homeApp.Status;

            // History and latest version are rebuilt only for production apps. For other apps they
            // keep whatever an earlier fetch set.
            if (App.IsProduction)
            {
                VersionHistory.Clear();
                List <AppVersionViewModel> latestV = null;
                // An available update becomes the single latest entry, and in that case no history
                // entry is flagged as latest.
                if (App.AvailableVersion != null)
                {
                    latestV = new List<AppVersionViewModel>();
                    latestV.Add(new AppVersionViewModel(App.AvailableVersion, "production"));
                }
                foreach (AppVersion v in App.VersionHistory)
                {
                    AppVersionViewModel vm = new AppVersionViewModel(v, "production");
                    // Without an update, the first history entry is copied into the latest list
                    // and flagged IsLatest in the history. For example, a history of 2.1 then 2.0
                    // gives 2.1 as latest. With no update and an empty history, LatestVersion
                    // becomes null.
                    if (latestV == null)
                    {
                        latestV = new List<AppVersionViewModel>{ new AppVersionViewModel(v, "production") };
                        vm.IsLatest = true;
                    }
                    VersionHistory.Add(vm);
                }

                LatestVersion = latestV;
            }

            // The running version is wrapped with the cached entry's release status rather than
            // the fixed production label.
            CurrentVersion = new AppVersionViewModel(App.CurrentVersion, homeApp.ReleaseStatus);
            // An available update marks the running version as not latest and records its name in
            // NewVersionName. Otherwise the running version counts as latest.
            if (App.AvailableVersion != null)
            {
                UpdateAvailable = true;
                CurrentVersion.IsLatest = false;
                NewVersionName = App.AvailableVersion.Version;
            }
            else
            {
                CurrentVersion.IsLatest = true;
                UpdateAvailable = false;
            }

            // The broad notification also refreshes NewVersionName, which raises no event of its
            // own.
            OnPropertyChanged("");
            return true;
        }

        public async Task<bool> StopAppAsync(CancellationToken ctoken)
        {
            var task = await DataBroker.StopAppAsync(name, ownerName, DefaultErrorHandler, ctoken);
            return task.Succeeded;
        }

        public async Task<AsyncResult> UpdateProcessVersionAsync(CancellationToken cancellationToken)
        {
            // Switches the app to App.AvailableVersion by name. That version is set only when a
            // fetch found an update, which is when UpdateAvailable is true.
            var appD = await DataBroker.ChangeAppVersion(name, App.AvailableVersion.Version, DefaultErrorHandler, cancellationToken);
            if (appD.Succeeded)
            {
                // A successful update is announced to other parts of the app through the message.
                AppProcessUpdatedMessage.Send(name, false);
            }

            // The result carries only the success flag, and its message is always empty.
            return new AsyncResult(appD.Succeeded, "");
        }

        #region IDataCollectionChangedHandler
        public void ItemAdded(HomeApp item, int index)
        {
        }

        public void ItemRemoved(HomeApp item, int index)
        {
        }

        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            // Matched on the old name and owner. The new name replaces the stored one before the
            // refetch with the constructor token.
            if (oldItem.Name == name && oldItem.Owner.Username == ownerName)
            {
                name = newItem.Name;
                await this.FetchAppAsync(eventToken);
            }
        }

        public void CollectionSet(List<HomeApp> items)
        {
        }
        #endregion
    }
}
