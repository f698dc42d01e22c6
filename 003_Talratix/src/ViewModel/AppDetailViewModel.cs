/*
 * Drives the detail screen for one home app identified by name and owner. It fetches the app
 * detail and its cached summary, copies status, health and version flags into bindable properties,
 * and starts or stops the app process. Fetches are serialized by an async lock and can be
 * triggered by initialisation, refresh, app process update messages and renames seen in the cached
 * home app list. Observing opens the app on the server and, when debugging is on, follows its
 * debugging topic. Stopping observation closes the app again, or on a session proxy disconnection
 * closes it only locally. Stopping the app waits until the Status property reports Stopped.
 */
using Talratix.Cloud;
using Talratix.Message;
using Talratix.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Signature of OnAccessRemoved; the event args carry a localized title and a message chosen by
    /// whether the current user owns the app.
    /// </summary>
    delegate void AccessRemovedEventHandler(object sender, AccessRemovedEventArgs e);

    /// <summary>
    /// Implements the cached home app list handler so that renames and removals of this app reach
    /// the screen, and IRunApp for starting and stopping the app.
    /// </summary>
    class AppDetailViewModel : ConnectedViewModel, DataModel.IDataCollectionChangedHandler<HomeApp>, IRunApp
    {
        /// <summary>
        /// Milliseconds StopAppAsync waits, through Task.Delay, for the status to become Stopped
        /// after the stop request succeeds.
        /// </summary>
        private const int STOP_APP_TIMEOUT = 30000;

        public ReentrancyGuard RunGuard { get; } = new ReentrancyGuard();
        public ReentrancyGuard StopGuard { get; } = new ReentrancyGuard();
        private bool advancedEnabled;
        public bool EnableAdvanceOptions
        {
            get { return advancedEnabled; }
            set { advancedEnabled = value; OnPropertyChanged("EnableAdvanceOptions"); }
        }

        private HomeApp homeApp;
        private HomeAppDetail app;
        private bool debugToggleEnabled;
        private bool debugEnabled;
        private AppStatus status;
        private AppHealth health;
        /// <summary>
        /// Serializes FetchApp, so overlapping fetches from refresh, update messages and renames
        /// apply their results one after another.
        /// </summary>
        private AsyncLock FetchLock = new AsyncLock();
        private bool enableStartButton;
        private bool enableStopButton;
        private bool deleted;
        private bool updateAvailable;

        /// <summary>
        /// Setting the same reference does nothing. Otherwise the debug toggle is enabled only for
        /// the owner of a development version, the start and stop buttons are re-enabled, and all
        /// properties are announced.
        /// </summary>
        public HomeAppDetail App
        {
            get { return app; }
            set
            {
                if (app == value) return;
                app = value;

                // field already exists from cached value at this point
                if (app != null)
                {
                    DebugToggleEnabled = this.IsOwner && this.App.IsDevelopment;
                    EnableStartButton = true;
                    EnableStopButton = true;
                }
                else
                {
                    DebugToggleEnabled = false;
                }

                OnAllPropertiesChanged();
            }
        }

        private string ownerName;
        /// <summary>
        /// Pending wait of StopAppAsync; the Status setter completes it when the status becomes
        /// Stopped.
        /// </summary>
        private TaskCompletionSource<bool> AppStoppedTCS;

        // MVC view can only show one dialog on start, this is so it can defer this dialog to later
        public bool ShowNoBindingsDialog
        {
            // True only when the app has device links and none of them names a linked device; with
            // no links at all it is false. For example, two links that both have an empty
            // LinkedDeviceName give true.
            get
            {
                bool show = true;
                if (HasBindings)
                {
                    foreach (HomeDeviceLink deviceLink in App.DeviceLinks)
                    {
                        if (!string.IsNullOrEmpty(deviceLink.LinkedDeviceName))
                        {
                            show = false;
                            break;
                        }
                    }
                }
                else
                {
                    show = false;
                }

                return show;
            }
        }

        public bool SharedWithMe => !IsOwner;

        public bool SharedByMe { get; private set; }

        public string OwnerIcon => App?.Owner.IconURI;
        public string OwnerDisplayName => App?.Owner.DisplayName;

        /// <summary>
        /// Compares against the cached summary, so before the first fetch it is false whenever a
        /// current username is set.
        /// </summary>
        public bool IsOwner => homeApp?.Owner.Username == AppContext.CurrentUserUsername;

        /// <summary>
        /// A null App lifts to null, and null &gt; 0 is false, so no app means no bindings.
        /// </summary>
        public bool HasBindings => App?.DeviceLinks.Count > 0;

        public bool DebugToggleEnabled
        {
            get { return debugToggleEnabled; }
            set { debugToggleEnabled = value; OnPropertyChanged("DebugToggleEnabled"); }
        }

        public bool DebugEnabled
        {
            get { return debugEnabled; }
            set { debugEnabled = value; OnPropertyChanged("DebugEnabled"); }
        }

        /// <summary>
        /// Single debug topic, wrapped in an outer list for each follow and unfollow call.
        /// </summary>
        private readonly List<string> APP_DEBUG_TOPIC = new List<string> { "debugging" };

        public bool IsProcessRunning
        {
            get
            {
                if (App == null)
                {
                    return false;
                }
                return Status == AppStatus.Started;
            }
        }

        public bool IsProcessStopped
        {
            get
            {
                if (App == null)
                {
                    return false;
                }

                return Status == AppStatus.Stopped;
            }
        }

        /// <summary>
        /// Every assignment notifies, even when the value is unchanged. It also announces the
        /// derived process and button properties, broadcasts the status through AppStatusMessage,
        /// and completes a pending StopAppAsync wait once the value is Stopped.
        /// </summary>
        public AppStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged("Status");
                OnPropertyChanged("IsProcessStopped");
                OnPropertyChanged("IsProcessRunning");
                OnPropertyChanged("ShowStartButton");
                OnPropertyChanged("ShowStopButton");
                Message.AppStatusMessage.Send(Status);
                if (AppStoppedTCS != null && status == AppStatus.Stopped)
                {
                    AppStoppedTCS.TrySetResult(true);
                }
            }
        }

        public AppHealth Health
        {
            get { return health; }
            set { health = value; OnPropertyChanged(nameof(Health)); this.OnPropertyChanged(nameof(Health)); }
        }

        /// <summary>
        /// Read straight from the cached summary; before the first fetch they report Stopped and
        /// READY.
        /// </summary>
        public AppStatus AppStatus => homeApp?.Status ?? AppStatus.Stopped;
        public AppHealth AppHealth => homeApp?.Health ?? AppHealth.READY;

        public bool HasControlPanel => App != null && (App.HasAppInterfaceOld || App.HasMapperControlPanel);
        public bool HasControlPanelOld => HasControlPanel && App.HasAppInterfaceOld;
        public bool HasMapperControlPanel => HasControlPanel && App.HasMapperControlPanel;
        public bool HasIOMappingsTab => IsOwner && HomeMapperEditorVM.HasEditableMappings(App.MapperDef);
        public bool EnableStartButton
        {
            get { return enableStartButton; }
            set { enableStartButton = value; OnPropertyChanged("EnableStartButton"); }
        }
        public bool EnableStopButton
        {
            get { return enableStopButton; }
            set { enableStopButton = value; OnPropertyChanged("EnableStopButton"); }
        }

        /// <summary>
        /// Starting and Stopped show the start button, while Started and Stopping show the stop
        /// button; any other status shows neither.
        /// </summary>
        public bool ShowStartButton => Status == AppStatus.Starting || Status == AppStatus.Stopped;
        public bool ShowStopButton => Status == AppStatus.Started || Status == AppStatus.Stopping;
        public string Name => homeApp.DisplayName;
        public string ShortDescription => homeApp?.ShortDescription;

        public string AppName { get; private set; }
        public bool Deleted
        {
            get { return deleted; }
            private set { deleted = value; OnPropertyChanged("Deleted"); }
        }

        public string OwnerUsername => ownerName;

        /// <summary>
        /// Passes force as true to the broker, unlike RefreshInternalAsync, which passes on its
        /// caller's flag.
        /// </summary>
        public async Task<bool> ForceRefreshApp(CancellationToken cancellationToken)
        {
            return await FetchApp(cancellationToken, true);
        }

        /// <summary>
        /// Warm start values are offered only when there is no mapper control panel.
        /// </summary>
        public bool HasCustomVals => App != null && App.HasWarmStartValues && !App.HasMapperControlPanel;
        public bool HasBindingsAndCustomVals => HasCustomVals && HasBindings;

        public bool UpdateAvailable
        {
            get { return updateAvailable; }
            set { updateAvailable = value; OnPropertyChanged("UpdateAvailable"); }
        }

        public bool IsProductionVersion { get; private set; }
        public bool IsDevelopment { get; private set; }

        public bool ShowStudioBanner => IsDevelopment && IsOwner;

        public bool ShowEdit => IsDevelopment && IsOwner;

        public bool FirstRun { get; set; }

        public event AccessRemovedEventHandler OnAccessRemoved;

        public int ApiVersion { get; private set; }

        public bool IsSupportedApiVersion => Talratix.ApiVersion.IsSupportedDAppApiVersion(this.ApiVersion);

        public AppDetailViewModel(string appName, string ownerName)
        {
            this.AppName = appName;
            this.ownerName = ownerName;
        }

        /// <summary>
        /// Restores the debug flag from the saved page state before fetching, so that
        /// FollowAppAsync later knows whether to follow the debug topic again.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken)
        {
            var pageState = DataModel.GetAppPageState(AppName, ownerName);
            DebugEnabled = Util.BoolOrFalse((bool?)pageState["debug"]);
            if (!(await FetchApp(cancellationToken))) return false;
            OnAllPropertiesChanged();
            return true;
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force)
        {
            return await FetchApp(cancellationToken, force);
        }

        /// <summary>
        /// The error callback turns a NotFoundError ApiException into an OnAccessRemoved event and
        /// marks it handled; any other error goes to DefaultErrorHandler. A failed result returns
        /// false and leaves every property untouched.
        /// </summary>
        private async Task<bool> FetchApp(CancellationToken cancellationToken, bool force = false)
        {
            using (await FetchLock.LockAsync())
            {
                var result = await DataBroker.GetHomeAppDetailAsync(AppName, ownerName, (err) => {
                    if (err.Ex is Talratix.SwaggerV2.Client.ApiException)
                    {
                        var ei = (Talratix.SwaggerV2.Client.ApiException)err.Ex;
                        if (Util.GetErrorName(ei) == "NotFoundError")
                        {
                            Util.LogEx(ei);
                            OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs() { Title = I18N.String(I18N.AdpAccessLostTitle), Message = IsOwner ? I18N.String(I18N.AdpAccessLostOwnerContent) : I18N.String(I18N.AdpAccessLostUserContent) });
                            return true;
                        }
                    }
                    return DefaultErrorHandler(err);
                }, cancellationToken, force);
                if (!result.Succeeded)
                {
                    return false;
                }

                // homeApp must be assigned before App, because the App setter reads IsOwner, which
                // depends on it.
                this.homeApp = CloudCache.GetHomeApp(AppName, ownerName);
                this.SharedByMe = this.homeApp.SharedByMe;
                this.Status = this.homeApp.Status;
                this.Health = this.homeApp.Health;

                // The version flags and ApiVersion are copied after App, so
                // StartObservingInternalAsync checks the version from the most recent fetch.
                App = result.Data;
                UpdateAvailable = App.HasAvailableVersion;
                IsProductionVersion = App.IsProduction;
                IsDevelopment = App.IsDevelopment;
                ApiVersion = App.ApiVersion;

                this.OnAllPropertiesChanged();
                return true;
            }
        }

        /// <summary>
        /// Runs only for a supported API version; otherwise it returns false without calling the
        /// base. The order is base observing, listening to the cached home app list, opening the
        /// app (and following debug if enabled), then subscribing to process updates. A failure at
        /// either awaited step ends with false and leaves the earlier steps in place.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken)
        {
            if (IsSupportedApiVersion)
            {
                if (!(await base.StartObservingInternalAsync(cancellationToken))) return false;
                CloudCache.StartListenHomeAppList(this);
                if (!(await FollowAppAsync(cancellationToken))) return false;
                AppProcessUpdatedMessage.Subscribe(OnAppUpdated);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignores the message contents: every process update triggers a full fetch under
        /// EventToken.
        /// </summary>
        private async void OnAppUpdated(AppProcessUpdatedMessage obj)
        {
            await FetchApp(EventToken);
        }

        /// <summary>
        /// DebugEnabled changes only when the broker call succeeds.
        /// </summary>
        public async Task<bool> SubscribeDebugLogsAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.FollowAppAsync(AppName, ownerName, new List<List<string>> { APP_DEBUG_TOPIC }, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
            {
                DebugEnabled = true;
            }
            return result.Succeeded;
        }

        /// <summary>
        /// On success it also clears the debug events already cached for this app.
        /// </summary>
        public async Task<bool> UnsubscribeDebugLogsAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.UnfollowAppAsync(AppName, ownerName, new List<List<string>> { APP_DEBUG_TOPIC }, DefaultErrorHandler, ctoken);
            if (result.Succeeded)
            {
                DebugEnabled = false;
                CloudCache.ActionClearAppDebugEvents(AppName, ownerName);
            }
            return result.Succeeded;
        }

        /// <summary>
        /// The debug topic is followed only after the open succeeds and only when DebugEnabled is
        /// set; the method returns the result of the last call made.
        /// </summary>
        private async Task<bool> FollowAppAsync(CancellationToken ctoken)
        {
            var result = await DataBroker.OpenAppAsync(AppName, ownerName, false, DefaultErrorHandler, ctoken);
            if (result.Succeeded && DebugEnabled)
            {
                result = await DataBroker.FollowAppAsync(AppName, ownerName, new List<List<string>> { APP_DEBUG_TOPIC }, DefaultErrorHandler, ctoken);
            }
            return result.Succeeded;
        }

        /// <summary>
        /// Skipped entirely once Deleted is set. Debug logs are unsubscribed only after a
        /// successful close, and that result does not affect the return value.
        /// </summary>
        private async Task<bool> UnfollowAppAsync(CancellationToken ctoken)
        {
            if (Deleted)
            {
                return true;
            }

            var res = await DataBroker.CloseAppAsync(AppName, ownerName, DefaultErrorHandler, ctoken);
            if (res.Succeeded)
            {
                await UnsubscribeDebugLogsAsync(ctoken);
            }
            return res.Succeeded;
        }

        /// <summary>
        /// If the base fails, nothing here runs. On a session proxy disconnection, the server close
        /// is replaced by a local silent close, preceded by an unfollow of the debug topic with
        /// extra flags when debugging is on. Otherwise a normal unfollow is awaited. In both
        /// branches, cache listening and the update subscription are removed afterwards, whatever
        /// the unfollow result.
        /// </summary>
        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken)
        {
            if (!(await base.StopObservingInternalAsync(sessionProxyDisconnection, ctoken))) return false;

            bool success = true;
            if (sessionProxyDisconnection)
            {
                if (DebugEnabled)  // this is a catch all case
                {
                    await DataBroker.UnfollowAppAsync(AppName, ownerName, new List<List<string>> { APP_DEBUG_TOPIC }, DefaultErrorHandler, ctoken, false, true);
                }
                CloudCache.ActionSilentCloseApp(AppName, ownerName);
            }
            else
            {
                success &= await UnfollowAppAsync(ctoken);
            }

            CloudCache.StopListenHomeAppList(this);
            AppProcessUpdatedMessage.Unsubscribe(OnAppUpdated);

            return success;
        }

        /// <summary>
        /// Disables the start button for the duration of the call. A DeviceLocked error is
        /// intercepted only when a handler is given. The handler receives a DevicesLockedViewModel
        /// whose two callbacks retry with force set and lock type exclusive or shared, and the
        /// error counts as handled. Other errors go to DefaultErrorHandler.
        /// </summary>
        public async Task<bool> StartAppAsync(Action<DevicesLockedViewModel> HandleDeviceLockedError, bool? forceStart, CancellationToken ctoken)
        {
            EnableStartButton = false;

            var result = await DataBroker.StartAppAsync(AppName, ownerName, null, forceStart, null, (error) =>
            {
                if (error.Ex is AsyncMessageHandlerErrorException && HandleDeviceLockedError != null)
                {
                    var ex = (AsyncMessageHandlerErrorException)error.Ex;
                    if (ex.ErrorName == "DeviceLocked")
                    {
                        HandleDeviceLockedError?.Invoke(DevicesLockedViewModel.GetLockedAppList(ex, async () => new AsyncResult(await StartAppAsync(HandleDeviceLockedError, true, "exclusive", ctoken), ""),
                                                                                               async () => new AsyncResult(await StartAppAsync(HandleDeviceLockedError, true, "shared", ctoken), "")));
                        return true;
                    }
                }
                return DefaultErrorHandler(error);
            }, ctoken);
            EnableStartButton = true;

            return result.Succeeded;
        }

        /// <summary>
        /// Retry path for the locked-device choice. It uses DefaultErrorHandler, so a second
        /// DeviceLocked error is not offered to the handler again.
        /// </summary>
        private async Task<bool> StartAppAsync(Action<DevicesLockedViewModel> HandleDeviceLockedError, bool force, string lockType, CancellationToken ctoken)
        {
            var result = await DataBroker.StartAppAsync(AppName, ownerName, lockType, force, null, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        /// <summary>
        /// Any earlier wait is cancelled before a new one is created. After a successful stop
        /// request, it waits up to STOP_APP_TIMEOUT for the Status setter to report Stopped. A
        /// timeout, a cancelled token or a superseded wait returns a Cancel result. A failed
        /// request skips the wait and returns a failure result.
        /// </summary>
        public async Task<AsyncResult> StopAppAsync(CancellationToken ctoken)
        {
            EnableStopButton = false;

            if (AppStoppedTCS != null)
            {
                AppStoppedTCS.TrySetCanceled();
            }
            AppStoppedTCS = new TaskCompletionSource<bool>();

            var status = await DataBroker.StopAppAsync(AppName, ownerName, DefaultErrorHandler, ctoken);
            if (status.Succeeded)
            {
                var t = await Task.WhenAny(AppStoppedTCS.Task, Task.Delay(STOP_APP_TIMEOUT, ctoken));
                if (t != AppStoppedTCS.Task || AppStoppedTCS.Task.IsCanceled)
                {
                    return new AsyncResult(AsyncResult.Status.Cancel, "");
                }
            }

            AppStoppedTCS = null;
            EnableStopButton = true;
            return new AsyncResult(status.Succeeded, "");
        }

        public bool ShouldShowEmptyLinksDialog()
        {
            return ShouldShowEmptyLinksDialog(App.DeviceLinks);
        }

        /// <summary>
        /// True only for a non-empty list in which no link resolves to a known home device. For
        /// example, one link to a device absent from the data model plus one with a null name gives
        /// true, while a single resolvable link gives false.
        /// </summary>
        internal static bool ShouldShowEmptyLinksDialog(List<HomeDeviceLink> deviceLinks)
        {
            if (deviceLinks.Count == 0)
            {
                return false;
            }
            foreach (var deviceLink in deviceLinks)
            {
                if (deviceLink.LinkedDeviceName != null && AppContext.DataModel.GetHomeDeviceForAppLink(deviceLink.LinkedDeviceName, deviceLink.LinkedDeviceOwnerName) != null)
                {
                    return false;
                }
            }
            return true;
        }

        public bool ShouldShowConnectingDevicesDialog()
        {
            return ShouldShowConnectingDevicesDialog(App.DeviceLinks);
        }

        /// <summary>
        /// For a non-empty list this is the opposite of ShouldShowEmptyLinksDialog: true as soon as
        /// one link resolves to a known home device. An empty list gives false for both.
        /// </summary>
        internal static bool ShouldShowConnectingDevicesDialog(List<HomeDeviceLink> deviceLinks)
        {
            if (deviceLinks.Count == 0)
            {
                return false;
            }
            foreach (var deviceLink in deviceLinks)
            {
                if (deviceLink.LinkedDeviceName != null && AppContext.DataModel.GetHomeDeviceForAppLink(deviceLink.LinkedDeviceName, deviceLink.LinkedDeviceOwnerName) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Additions and full resets get no reaction here; only removals and replacements of this
        /// app are handled.
        /// </summary>
        public void ItemAdded(HomeApp item, int index)
        {
        }

        /// <summary>
        /// Matches this app by name and owner username and raises the same access-lost event that a
        /// NotFoundError fetch raises.
        /// </summary>
        public void ItemRemoved(HomeApp item, int index)
        {
            if (item.Name == AppName && item.Owner.Username == ownerName)
            {
                OnAccessRemoved?.Invoke(this, new AccessRemovedEventArgs() { Title = I18N.String(I18N.AdpAccessLostTitle), Message = IsOwner ? I18N.String(I18N.AdpAccessLostOwnerContent) : I18N.String(I18N.AdpAccessLostUserContent) });
                return;
            }
        }

        /// <summary>
        /// A replacement of this app adopts the new name before refetching, so the fetch and later
        /// server calls use it, while the owner stays the same. It runs as async void from the
        /// collection callback.
        /// </summary>
        public async void ItemReplaced(HomeApp newItem, HomeApp oldItem, int index)
        {
            if (oldItem.Name == AppName && oldItem.Owner.Username == ownerName)
            {
                AppName = newItem.Name;
                await FetchApp(EventToken);

                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.HomeDApps2, newItem);
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.DApps3, newItem);
                AppContext.PlatformApp.HandleNum(NewUserMessage.Key.DApps4, newItem);
            }
            return;
        }

        public void CollectionSet(List<HomeApp> items)
        {   
        }
    }
}
