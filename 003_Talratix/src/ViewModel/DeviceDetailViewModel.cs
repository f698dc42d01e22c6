/*
 * Presents one device, identified by a name and an owner username, to the detail screen. It
 * fetches the device detail and the home-device entry through DataBroker and CloudCache, derives
 * display properties from them, and builds soft-panel view models for the device's persistent and
 * system variables. Initialization fetches the device and loads stored events. Observation then
 * registers CloudCache listeners and a timer, and the matching stop call removes them. Incoming
 * event messages are not applied to EventList at once: they are queued as actions and drained in
 * batches on the platform dispatcher. A fetch lock makes a refresh and a rename-triggered fetch
 * run one after the other.
 */
using Android.Util;
using Talratix.Cloud;
using Talratix.Droid;
using Talratix.Message;
using Talratix.Model;
using static Talratix.DataModel;
using Nito.AsyncEx;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataBroker = Talratix.Cloud.DataBroker;

namespace Talratix.ViewModel
{
    /// <summary>
    /// Listens to three CloudCache feeds: the device's event list, property changes on its variable
    /// data, and the home-device list. A replaced entry in the home-device list that matches this
    /// device triggers a refetch.
    /// </summary>
    class DeviceDetailViewModel : ConnectedViewModel, IDataCollectionChangedHandler<EventMessage>, IDataItemPropertyChangedHandler, IDataCollectionChangedHandler<HomeDevice> {

        public HomeDeviceDetail Device { get; private set; }
        public HomeDevice HomeDevice { get; private set; }

        /// <summary>
        /// Empty string until the first successful fetch sets Device.
        /// </summary>
        public string Name {
            get {
                return Device == null ? "" : Device.DisplayName;
            }
        }

        public bool IsSimulated {
            get {
                return false;
            }
        }

        public bool IsDevelopment {
            get {
                // True only for the owner, and only when the cached home-device entry reports the
                // release status "development". While HomeDevice is null, the null-conditional
                // comparison gives false.
                return HomeDevice?.ReleaseStatus == "development" && IsOwner;
            }
        }

        public string ReleaseStatus {
            get {
                return HomeDevice == null ? string.Empty : HomeDevice.ReleaseStatus;
            }
        }

        public string SoftDeviceName {
            get {
                return HomeDevice == null ? string.Empty : HomeDevice.SoftDeviceName;
            }
        }

        public string Version {
            get {
                return HomeDevice == null ? string.Empty : HomeDevice.Version;
            }
        }

        public bool SharedWithMe {
            get {
                return !IsOwner;
            }
        }

        public bool SharedByMe { get; private set; }

        public string OwnerIcon {
            get {
                return Device?.Owner.IconURI;
            }
        }

        public string OwnerName {
            get {
                return Device?.Owner.DisplayName;
            }
        }

        public string OwnerUserName {
            get {
                return Device?.Owner?.Username;
            }
        }

        public DeviceHealth Health {
            get {
                return HomeDevice == null ? DeviceHealth.UNKNOWN : HomeDevice.Health;
            }
        }

        /// <summary>
        /// The countdown bounds pass through from the home-device entry, and 0 stands for no device
        /// loaded.
        /// </summary>
        public long AvailableStartTime {
            get {
                return HomeDevice == null ? 0L : HomeDevice.HealthCountdownStart;
            }
        }

        public long AvailableEndTime {
            get {
                return HomeDevice == null ? 0L : HomeDevice.HealthCountdownEnd;
            }
        }

        public bool IsShared {
            get {
                return HomeDevice != null && (HomeDevice.SharedByMe || HomeDevice.IsShared);
            }
        }

        /// <summary>
        /// Strictly above one, so a device in use by exactly one session reports false.
        /// </summary>
        public bool InUseByMany {
            get {
                return HomeDevice != null && HomeDevice.NumInUse > 1L;
            }
        }

        public string IconUrl {
            get {
                return HomeDevice?.IconUri;
            }
        }

        public string ConnectionHelpTopic {
            get {
                // Looks up the help topic in ProtocolConfig by the device's protocol id, and
                // returns null before the first fetch.
                return Device == null ? null : ProtocolConfig.For(Device.ProtocolId).ConnectionHelpTopic;
            }
        }

        public bool ShowConnectionHelp {
            get {
                // Shown to the owner for any health other than AVAILABLE and IN_USE. This includes
                // UNKNOWN, which is reported while no home device is loaded.
                return Health != DeviceHealth.AVAILABLE && Health != DeviceHealth.IN_USE && IsOwner;
            }
        }

        private SoftPanelViewModel pVars;
        /// <summary>
        /// RebuildPvars replaces the whole panel on every fetch. Later variable changes from
        /// CloudCache are merged into the current instance by HandlePropertyChanged.
        /// </summary>
        public SoftPanelViewModel PVars {
            get { return pVars; }
            set {
                pVars = value;
                OnPropertyChanged("PVars");
            }
        }

        private SoftPanelViewModel sysVars;
        public SoftPanelViewModel SysVars {
            get { return sysVars; }
            set {
                sysVars = value;
                OnPropertyChanged("SysVars");
            }
        }

        private bool userEnabled;
        public bool UserEnabled {
            get {
                return userEnabled;
            }
            set {
                userEnabled = value;
                OnPropertyChanged("UserEnabled");
            }
        }

        /// <summary>
        /// Identifies the device by name only. UserEnabled is set locally on success without a
        /// refetch. On failure the flag keeps its value and the error goes to DefaultErrorHandler.
        /// </summary>
        public async Task<bool> EnableDeviceAsync(CancellationToken ctoken) {
            DataResult<bool> result = await DataBroker.EnableDeviceAsync(name, DefaultErrorHandler, ctoken);
            if (result.Succeeded) {
                UserEnabled = true;
            }
            return result.Succeeded;
        }

        public async Task<bool> DisableDeviceAsync(CancellationToken ctoken) {
            DataResult<bool> result = await DataBroker.DisableDeviceAsync(name, DefaultErrorHandler, ctoken);
            if (result.Succeeded) {
                UserEnabled = false;
            }
            return result.Succeeded;
        }

        private bool shareData;
        public bool ShareData {
            get {
                return shareData;
            }
            private set {
                if (value != shareData) {
                    shareData = value;
                    OnPropertyChanged("ShareData");
                }
            }
        }

        // general status queries

        public bool IsOwner {
            get {
                // When HomeDevice is null the left side is null, so the result is false unless the
                // current username is also null.
                return HomeDevice?.Owner.Username == AppContext.CurrentUserUsername;
            }
        }

        public bool ShowDebugToggle {
            get {
                // True for the owner when the current version or any available version is in
                // development. It reads Device directly, so it expects a completed fetch.
                return IsOwner && (Device.AvailableVersions.Any(v => v.ReleaseStatus == "development") || Device.CurrentVersion.ReleaseStatus == "development");
            }
        }

        public string ProtocolId {
            get {
                return Device?.ProtocolId;
            }
        }

        public async Task<bool> SubscribeDebugLogsAsync(CancellationToken ctoken) {
            // Follows the device's debug stream on the server. StartObservingInternalAsync calls
            // it only when DebugEnabled is already set.
            DataResult<bool> result = await DataBroker.FollowDeviceDebugAsync(name, ownerUsername, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        public async Task<bool> UnsubscribeDebugLogsAsync(CancellationToken ctoken) {
            // Passes false as the last argument. StopObservingInternalAsync passes true instead
            // when the session proxy has disconnected.
            DataResult<bool> result = await DataBroker.UnfollowDeviceDebugAsync(name, ownerUsername, DefaultErrorHandler, ctoken, false);
            return result.Succeeded;
        }

        private bool debugEnabled;
        public bool DebugEnabled {
            get {
                return debugEnabled;
            }
            // DeviceDebugStateMessage is sent only on a real change, but PropertyChanged is raised
            // on every assignment, so bindings resync even when the value stays the same.
            set {
                if ((value != debugEnabled)) {
                    debugEnabled = value;
                    DeviceDebugStateMessage.Send(name, DebugEnabled);
                }
                OnPropertyChanged("DebugEnabled");
            }
        }

        /// <summary>
        /// Items are added and removed by queued actions that ProcessEventQueue runs on the
        /// dispatcher. InitInternalAsync and ClearDebugLog clear the list directly.
        /// </summary>
        ObservableCollection<LogEventHolder> eventList = new ObservableCollection<LogEventHolder>();
        public ObservableCollection<LogEventHolder> EventList {
            get {
                return eventList;
            }
            set {
                eventList = value;
                OnPropertyChanged("EventList");
            }
        }

        private bool updateAvailable;
        public bool UpdateAvailable {
            get {
                return updateAvailable;
            }
            set {
                updateAvailable = value;
                OnPropertyChanged("UpdateAvailable");
            }
        }

        public bool IsPublishedVersion {
            get {
                // Both "production" and "experimental" count as published. "development" and any
                // other status do not.
                return HomeDevice?.ReleaseStatus == "production" || HomeDevice?.ReleaseStatus == "experimental";
            }
        }

        public bool ShowEdit {
            get {
                return IsDevelopment;
            }
        }

        /// <summary>
        /// Used as both the first delay and the period of eventTimer, so queued event actions reach
        /// EventList in batches about every 1.5 seconds.
        /// </summary>
        private const int DEBUG_LOG_BATCH_DELAY = 1500; // milliseconds

        private Timer eventTimer;

        /// <summary>
        /// Held for all of FetchDeviceAsync, so concurrent fetches run one after another and never
        /// mix Device and HomeDevice from different responses.
        /// </summary>
        readonly AsyncLock DeviceFetchLock = new AsyncLock();

        /// <summary>
        /// Not readonly: ItemReplaced overwrites it when this device is replaced under a new name,
        /// and later server calls use the new name. ownerUsername never changes after construction.
        /// </summary>
        private string name;
        private string ownerUsername;

        /// <summary>
        /// A concurrent queue, so that AddEvent and RemoveEvent and the timer-driven drain can
        /// reach it from different threads. Actions run in the order they were enqueued.
        /// </summary>
        private ConcurrentQueue<Action> pendingEvents = new ConcurrentQueue<Action>();

        public DeviceDetailViewModel(string name, string ownerName) {
            this.name = name;
            this.ownerUsername = ownerName;
        }

        /// <summary>
        /// Reads the variables through Device.Name and Device.Owner.Username, while RebuildSysVars
        /// uses the name and owner held by this view model. Both pass Device.Name as the command
        /// key prefix.
        /// </summary>
        private bool RebuildPvars() {
            PVars = new SoftPanelViewModel(CloudCache.GetDevicePVars(Device.Name, Device.Owner.Username), Device.SoftPanel, Device.Name);
            return true;
        }
        private bool RebuildSysVars() {
            SysVars = new SoftPanelViewModel(CloudCache.GetDeviceSysVars(name, ownerUsername), HomeDeviceDetail.SysVarsDef, Device.Name);
            return true;
        }

        /// <summary>
        /// Returns false when the fetch fails or when any exception is thrown; an exception is
        /// recorded with SetError, not rethrown. Events are only queued here, so they reach
        /// EventList once the timer created in StartObservingInternalAsync drains the queue.
        /// </summary>
        protected override async Task<bool> InitInternalAsync(CancellationToken cancellationToken) {
            try {
                if (!await FetchDeviceAsync(cancellationToken, false)) {
                    return false;
                }

                // Loads events fetched during the device detail page load
                List<EventMessage> events = DataBroker.GetDeviceEvents(name, ownerUsername);
                // The clear takes effect at once, but the refill is deferred through the queue.
                EventList.Clear();
                if (events != null) {
                    foreach (EventMessage e in events) {
                        AddEvent(e);
                    }
                }

                // Starts with debug logs off. The setter sends DeviceDebugStateMessage only if the
                // flag was previously true.
                DebugEnabled = false;

                return true;
            } catch (Exception e) {
                SetError(e);
            }
            return false;
        }

        protected override async Task<bool> RefreshInternalAsync(CancellationToken cancellationToken, bool force) {
            return await FetchDeviceAsync(cancellationToken, force);
        }

        /// <summary>
        /// On failure it returns false and leaves every property as it was, because nothing is
        /// assigned before the success check.
        /// </summary>
        public async Task<bool> FetchDeviceAsync(CancellationToken cancellationToken, bool force) {
            using (await DeviceFetchLock.LockAsync()) {
                DataResult<HomeDeviceDetail> deviceResult = await DataBroker.GetHomeDeviceDetailAsync(name, ownerUsername, DefaultErrorHandler, cancellationToken, force);

                if (!deviceResult.Succeeded) {
                    return false;
                }

                Device = deviceResult.Data;

                // HomeDevice is read from CloudCache rather than from the detail response, and its
                // UserEnabled and SharedByMe values seed the local flags.
                HomeDevice = CloudCache.GetHomeDevice(name, ownerUsername);
                UserEnabled = HomeDevice.UserEnabled;

                HandleFetchPvars();

                // Only the first production entry among the available versions is compared, and
                // only when the current version is also production. If VersionComparison returns 1
                // (the available version ranks higher), UpdateAvailable is set; a result of 0
                // (equal versions) clears it. A current development version never shows an update.
                DeviceVersion availableVersion = Device.AvailableVersions
                    .Where(v => v.ReleaseStatus == "production").FirstOrDefault();
                if ((Device.CurrentVersion.ReleaseStatus == "production") && 
                    (availableVersion != null) && 
                    HomeDeviceDetail.VersionComparison(availableVersion.Version, Device.CurrentVersion.Version) > 0) {
                    UpdateAvailable = true;
                } else {
                    UpdateAvailable = false;
                }

                SharedByMe = HomeDevice.SharedByMe;

                // Sends one notification for all properties after every field is updated, because
                // the computed getters above raise none of their own.
                OnAllPropertiesChanged();

                return true;
            }
        }

        /// <summary>
        /// Reads PVars.Data, so a fetch must have built PVars first. If the cached variable data
        /// already flags an exceeded event rate, the throttling notice appears at start. The maker
        /// text is picked when ShowDebugToggle is true, the same choice HandleEventRateExceeded
        /// makes for later messages.
        /// </summary>
        protected override async Task<bool> StartObservingInternalAsync(CancellationToken cancellationToken) {
            EventRateExceededMessage.Subscribe(HandleEventRateExceeded);
            CloudCache.StartListenDeviceEventList(this, name, ownerUsername);
            CloudCache.StartListenDevicePvarPropertyChanged(this, name, ownerUsername, true);
            if (PVars.Data.EventRateExceeded) {
                if (ShowDebugToggle) {
                    ErrorSummary = I18N.String(I18N.DdEventsThrottledMakerMessage);
                } else {
                    ErrorSummary = I18N.String(I18N.DdEventsThrottledMessage);
                }
            }

            CloudCache.StartListenDeviceSysVarPropertyChanged(this, name, ownerUsername, true);

            CloudCache.StartListenHomeDeviceList(this);

            // StopObservingInternalAsync disposes this timer and sets the field to null.
            eventTimer = new Timer(ProcessEventQueue, null, DEBUG_LOG_BATCH_DELAY, DEBUG_LOG_BATCH_DELAY);

            // Subscribes to the debug logs again only when debugging was already on, and returns
            // true otherwise.
            return (!DebugEnabled || await SubscribeDebugLogsAsync(cancellationToken));
        }

        /// <summary>
        /// The sys-var listener started in StartObserving is stopped here as well.
        /// </summary>
        protected override async Task<bool> StopObservingInternalAsync(bool sessionProxyDisconnection, CancellationToken ctoken) {
            EventRateExceededMessage.Unsubscribe(HandleEventRateExceeded);
            CloudCache.StopListenDeviceEventList(this, name, ownerUsername);
            CloudCache.StopListenDevicePvarPropertyChanged(this, name, ownerUsername);
            CloudCache.StopListenDeviceSysVarPropertyChanged(this, name, ownerUsername);

            CloudCache.StopListenHomeDeviceList(this);

            eventTimer.Dispose();
            eventTimer = null;

            // Unsubscribes only when debugging is on. On a session proxy disconnection, the
            // unfollow call passes true as its last argument instead of going through
            // UnsubscribeDebugLogsAsync.
            if (DebugEnabled) {
                if (sessionProxyDisconnection) {
                    DataResult<bool> result = await DataBroker.UnfollowDeviceDebugAsync(name, ownerUsername, DefaultErrorHandler, ctoken, true);
                    return result.Succeeded;
                } else {
                    return await UnsubscribeDebugLogsAsync(ctoken);
                }
            }
            return true;
        }

        private void HandleEventRateExceeded(EventRateExceededMessage obj) {
            // The message is broadcast, so it is filtered by both name and owner; throttling on
            // another device leaves this screen's ErrorSummary alone.
            if (obj.Key.Name == name && obj.Key.OwnerName == ownerUsername) {
                if (ShowDebugToggle) {
                    ErrorSummary = I18N.String(I18N.DdEventsThrottledMakerMessage);
                } else {
                    ErrorSummary = I18N.String(I18N.DdEventsThrottledMessage);
                }
            }

        }

        private bool HandleFetchPvars() {
            // System variables are rebuilt before persistent variables.
            if (!RebuildSysVars()) {
                return false;
            }
            return RebuildPvars();
        }

        public async Task<bool> ResetAdapterAsync(CancellationToken ctoken) {
            // With no variable panel loaded, there is nothing to reset: it reports success without
            // a server call.
            if (PVars == null) {
                return true;
            }
            DataResult<bool> result = await DataBroker.ResetDeviceAsync(name, ownerUsername, DefaultErrorHandler, ctoken);
            return result.Succeeded;
        }

        public void ItemAdded(EventMessage item, int index) {
            AddEvent(item);
        }

        public void ItemRemoved(EventMessage item, int index) {
            RemoveEvent(item);
        }

        /// <summary>
        /// Whole-list and in-place replacements of events are ignored. Only single adds and removes
        /// reach EventList.
        /// </summary>
        public void CollectionSet(List<EventMessage> items) {
        }
        public void ItemReplaced(EventMessage newItem, EventMessage oldItem, int index) {
        }

        public void HandlePropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs args) {
            // The source is matched by reference against the current Data objects, so
            // notifications from a SoftPanelData replaced by a later fetch are ignored. An empty
            // property name or the name "PVars" triggers a merge for either panel.
            if (PVars != null && sender == (object)PVars.Data) {
                if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == "PVars") {
                    PVars?.Merge((SoftPanelData)sender);
                }
            } else {
                if (sender == (object)SysVars.Data) {
                    if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == "PVars") {
                        SysVars?.Merge((SoftPanelData)sender);
                    }
                }
            }
        }

        public string LogsAsString() {
            // Writes one line per event in display order, as "[timestamp] tag text". An empty list
            // gives an empty string.
            if (eventList == null) {
                return null;
            }
            string result = "";
            foreach (LogEventHolder h in eventList) {
                result += "["+h.Timestamp +"] " + h.Tag + " " + h.Text + "\n";
            }
            return result;
        }

        public void ClearDebugLog() {
            // Clears both the visible list and the events CloudCache holds for this device.
            EventList.Clear();
            CloudCache.ActionClearDeviceEvents(name, ownerUsername);
        }

        protected void AddEvent(EventMessage e) {
            // The conversion to LogEventHolder happens at drain time on the dispatcher. An event
            // for which the converter returns null is dropped.
            pendingEvents.Enqueue(() => {
                LogEventHolder holder = DeviceDetailUtil.FromPvarsUpdateEvent(e, false);
                if (holder != null) {
                    EventList.Add(holder);
                }
            });
        }

        protected void RemoveEvent(EventMessage e) {
            // Matches by reference against each holder's Message and removes only the first match.
            // An event that is not in the list changes nothing.
            pendingEvents.Enqueue(() => {
                for (int i = 0; i < EventList.Count; i++) {
                    if (EventList[i].Message == e) {
                        EventList.RemoveAt(i);
                        return;
                    }
                }
            });
        }

        private void ProcessEventQueue(object state) {
            // The drain is handed to the platform dispatcher, so EventList, which the UI binds to,
            // changes there. The loop runs until the queue is empty, so it also runs actions
            // enqueued during the drain.
            AppContext.PlatformApp.Dispatch(() => {
                Action actionToRun;
                while (pendingEvents.TryDequeue(out actionToRun)) {
                    actionToRun();
                }
            });
        }

        public void ItemAdded(HomeDevice item, int index) {
        }

        public void ItemRemoved(HomeDevice item, int index) {
        }

        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index) {
            // Matches this device by the old name and owner, then adopts the new name and
            // refetches under EventToken.
            if (oldItem.Name == name && oldItem.Owner.Username == ownerUsername) {
                name = newItem.Name;
                _ = await FetchDeviceAsync(EventToken, false);
            }
            // Runs for every replaced home device, whether or not it matches, and reports to
            // HandleNum whether its health changed.
            AppContext.PlatformApp.HandleNum(NewUserMessage.Key.HomeDevices2, oldItem.Health == newItem.Health ? false : true);
        }

        public void CollectionSet(List<HomeDevice> items) {
        }

    }
}
