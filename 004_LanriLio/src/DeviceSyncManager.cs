using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Util;
using Nito.AsyncEx;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

class DeviceSyncManager {
    ResourceCache resourceCache;
    PageListener pageListener;
    PageListener noticeListener;
    SocketServer socketServer;
    ConnectionManager connectionManager;
    HttpClient httpClient;
    bool isRunning;
    readonly DeviceBridgeProtocol protocol;
    /// <summary>
    /// The connection timeout in seconds equals the SSDP time-to-live.
    /// </summary>
    static readonly TimeSpan connectionTimeout = TimeSpan.FromSeconds(SsdpConstants.TimeToLive);
    /// <summary>
    /// One and a half times the request timeout. For example, a 10 s RequestTimeout gives a 15 s
    /// threshold.
    /// </summary>
    public static readonly TimeSpan StaleThreshold = TimeSpan.FromTicks(AppConstants.RequestTimeout.Ticks * 3L / 2L);

    DeviceBridgeProtocol Protocol => protocol;

    Logger logger = Logger.GetInstance(nameof(DeviceSyncManager), "Droid");
    readonly AsyncLock receiverMutex = new AsyncLock();
    ConcurrentDictionary<string, EdgeConnector> activeDeviceReceivers = new ConcurrentDictionary<string, EdgeConnector>();
    ConcurrentDictionary<string, EdgeConnector> pendingDeviceReceivers = new ConcurrentDictionary<string, EdgeConnector>();
    Dictionary<string, EdgeConnector> knownDevices = new Dictionary<string, EdgeConnector>();
    readonly AsyncLock watchDogMutex = new AsyncLock();
    ConcurrentDictionary<string, Task> restartScanningTasks = new ConcurrentDictionary<string, Task>();
    readonly List<IAccessPolicy> policies = new List<IAccessPolicy> { new EmptyFieldsValidator(), new ContainsValidator() };

    public DeviceSyncManager(DeviceBridgeProtocol protocol) {
        this.protocol = protocol;
    }

    async void OnReceived(object sender, PageListener.PageFoundEventArgs evt) {
        try {
            // Locks are always taken as watchDogMutex first, then receiverMutex. StopAsync takes
            // them in the same order.
            using (await watchDogMutex.LockAsync()) {
                if (!isRunning) {
                    return;
                }
                // A page that any policy accepts is logged and dropped without being registered.
                foreach (var policy in policies) {
                    if (policy.IsAllowed(evt.Page)) {
                        logger.Debug(ResourceStrings.Lookup(31971), evt.Page);
                        return;
                    }
                }
                if (evt.Page.Server == null) {
                    // Pages that arrive without a server get the shared socket server.
                    evt.Page.Server = socketServer;
                }
                using (await receiverMutex.LockAsync()) {
                    // The first announcement of an id creates and initializes its connector. Later
                    // ones reuse the same instance.
                    if (!knownDevices.TryGetValue(evt.Page.Id, out EdgeConnector device)) {
                        device = new EdgeConnector(Protocol, evt.Page, this);
                        Protocol.InitializeDevice(device);
                        knownDevices.Add(evt.Page.Id, device);
                    }
                    var previousDiscovery = device.Discovery;
                    device.Discovery = evt;
                    device.UpdateLastActivity();
                    if (device.IsEnabled) {
                        // The device announced itself from a new address. Disconnecting lets the
                        // check below start a fresh session against that address.
                        if (!device.Discovery.Source.Endpoint.Address.Equals(previousDiscovery.Source.Endpoint.Address)) {
                            await device.SetReachableAsync(false, null);
                        }
                        if (!device.Online) {
                            logger.Info(ResourceStrings.Lookup(31914) + device);
                            await device.ActivateAsync(device.GetExtraInfo());
                        }
                    }
                    // Recording the device here marks it as seen in this round, which keeps
                    // SynchronizeAsync from removing it.
                    pendingDeviceReceivers[device.DeviceId] = device;
                    await Protocol.RegisterDeviceAsync(device, false);
                    await Protocol.DeviceKey.SetRangeAsync(device, device.DeviceId, RegistryDevice.Range.Medium, null);
                }
            }
        }
        catch (Exception e) {
            logger.Error("Exception in OnReceived" + e);
        }
    }

    async Task ResetDeviceAsync(EdgeConnector device) {
        // A minimum LastSeen makes the device count as stale right away in the next scan's age
        // check.
        device.LastSeen = DateTimeOffset.MinValue;
        if (device.IsEnabled && device.Online) {
            logger.Info(ResourceStrings.Lookup(31797) + device);
            await device.SetReachableAsync(false, null);
        }
    }

    async void OnStateChange(object sender, EventArgs e) {
        try {
            using (await watchDogMutex.LockAsync()) {
                if (!isRunning) {
                    return;
                }
                await ProbeDevicesAsync();
            }
        }
        catch (Exception ex) {
            logger.Error("Exception in OnStateChange: " + ex);
        }
    }

    async void OnNotice(object sender, PageListener.NoticeEventArgs evt) {
        try {
            using (await watchDogMutex.LockAsync()) {
                if (!isRunning) {
                    return;
                }
                await RemoveDeviceAsync(evt.Message);
            }
        }
        catch (Exception e) {
            logger.Error(ResourceStrings.Lookup(31814) + e);
        }
    }

    async Task RemoveDeviceAsync(string deviceKey) {
        using (await receiverMutex.LockAsync()) {
            if (knownDevices.TryGetValue(deviceKey, out EdgeConnector device)) {
                await ResetDeviceAsync(device);
                // The device is marked unreachable before it leaves every map and is unregistered.
                await Protocol.DeviceKey.SetRangeAsync(device, device.DeviceId, RegistryDevice.Range.Unreachable, null);
                knownDevices.Remove(deviceKey);
                pendingDeviceReceivers.TryRemove(deviceKey, out EdgeConnector removed);
                activeDeviceReceivers.TryRemove(deviceKey, out removed);
                await Protocol.UnregisterDeviceAsync(device);
            }
        }
    }

    async void OnResponse(object sender, PageListener.ResponseEventArgs evt) {
        try {
            using (await watchDogMutex.LockAsync()) {
                if (!isRunning) {
                    return;
                }
                using (await receiverMutex.LockAsync()) {
                    if (knownDevices.TryGetValue(evt.Message, out EdgeConnector device)) {
                        await Protocol.RegisterDeviceAsync(device, false);
                        await Protocol.DeviceKey.SetRangeAsync(device, device.DeviceId, RegistryDevice.Range.Medium, null);
                    } else {
                        // An answer from an unknown id starts a new scan without awaiting it. Its
                        // exceptions are observed so they are not lost.
                        TaskExtensions2.ObserveExceptions(Protocol.StartScanAsync(), true);
                    }
                }
                // This runs after receiverMutex is released because RefreshDeviceAsync takes it
                // itself.
                await RefreshDeviceAsync(evt.Message);
            }
        }
        catch (Exception e) {
            logger.Error(ResourceStrings.Lookup(31871) + e);
        }
    }

    async Task RefreshDeviceAsync(string deviceKey) {
        bool reconnect = false;
        using (await receiverMutex.LockAsync()) {
            if (knownDevices.TryGetValue(deviceKey, out EdgeConnector device)) {
                device.UpdateLastActivity();
                if (device.IsEnabled && !device.Online) {
                    reconnect = true;
                } else if (device.Online && !await device.CheckConnectionAsync()) {
                    logger.Debug(ResourceStrings.Lookup(32150) + device + ResourceStrings.Lookup(32133));
                    reconnect = true;
                    await ResetDeviceAsync(device);
                }
            }
        }
        // The timeout is changed after receiverMutex is released. The periodic work,
        // RetrySecondaryAsync, scans through ScanDevicesAsync, which takes receiverMutex itself.
        if (reconnect) {
            await connectionManager.ChangeTimeoutAsync(connectionTimeout);
        }
    }

    public async Task SynchronizeAsync(PowerState.PowerStateKind kind, CancellationToken token, Func<bool> shouldStop) {
        // Rotate the round sets. Devices announced in the previous round become the active set,
        // and a fresh pending set collects the announcements of this scan. Afterwards, any active
        // device that was not announced again is removed.
        activeDeviceReceivers = pendingDeviceReceivers;
        pendingDeviceReceivers = new ConcurrentDictionary<string, EdgeConnector>();
        try {
            await ScanDevicesAsync(pageListener, token);
        }
        finally {
            // If the round is being stopped, the old set is put back and nothing is removed,
            // because missing announcements then mean nothing.
            if (shouldStop()) {
                pendingDeviceReceivers = activeDeviceReceivers;
            } else {
                foreach (var entry in activeDeviceReceivers) {
                    if (!pendingDeviceReceivers.ContainsKey(entry.Key)) {
                        await RemoveDeviceAsync(entry.Key);
                    }
                }
            }
        }
    }

    async Task ProbeDevicesAsync() {
        bool reconnect = false;
        using (await receiverMutex.LockAsync()) {
            // All known devices are checked in parallel. Any failed check triggers a single
            // timeout change afterwards.
            await Task.WhenAll(knownDevices.Values.Select(async device => {
                if (device.Online && !await device.CheckConnectionAsync()) {
                    logger.Debug(ResourceStrings.Lookup(32150) + device + ResourceStrings.Lookup(32133));
                    reconnect = true;
                    await ResetDeviceAsync(device);
                }
            }));
        }
        if (reconnect) {
            await connectionManager.ChangeTimeoutAsync(connectionTimeout);
        }
    }

    public async Task StartAsync(JObject configuration) {
        using (await watchDogMutex.LockAsync()) {
            httpClient = new HttpClient();
            resourceCache = new ResourceCache(httpClient);
            pageListener = new PageListener(resourceCache);
            pageListener.PageFound += OnReceived;
            noticeListener = new PageListener(resourceCache);
            noticeListener.PageFound += OnReceived;
            noticeListener.ResponseReceived += OnResponse;
            noticeListener.NoticeReceived += OnNotice;
            noticeListener.ListenersReset += OnStateChange;
            socketServer = new SocketServer(resourceCache);
            await socketServer.StartAsync();
            // The manager periodically runs RetrySecondaryAsync, which scans through the notice
            // listener.
            connectionManager = new ConnectionManager(new PeriodicTaskRunner.WorkDelegate(RetrySecondaryAsync), AppConstants.RequestTimeout);
            await noticeListener.StartAsync();
            // The flag is set last, so the event handlers ignore everything until the server, the
            // connection manager and the notice listener are all up. pageListener is only used by
            // SynchronizeAsync.
            isRunning = true;
        }
    }

    public async Task StopAsync() {
        using (await watchDogMutex.LockAsync()) {
            await pageListener.StopAsync();
            await noticeListener.StopAsync();
            await connectionManager.DisposeAsync();
            connectionManager = null;
            // Outstanding probes are awaited before the registry is cleared, so none of them works
            // on a device after it has been dropped.
            await Task.WhenAll(restartScanningTasks.Values);
            restartScanningTasks.Clear();
            using (await receiverMutex.LockAsync()) {
                knownDevices.Clear();
                pendingDeviceReceivers.Clear();
                activeDeviceReceivers.Clear();
            }
            await socketServer.StopAsync();
            socketServer = null;
            noticeListener.ListenersReset -= OnStateChange;
            noticeListener.NoticeReceived -= OnNotice;
            noticeListener.PageFound -= OnReceived;
            noticeListener.ResponseReceived -= OnResponse;
            noticeListener = null;
            pageListener.PageFound -= OnReceived;
            pageListener = null;
            resourceCache.Clear();
            resourceCache = null;
            httpClient.Dispose();
            httpClient = null;
            // Handlers that were waiting on watchDogMutex see this flag and return without
            // touching the nulled members.
            isRunning = false;
        }
    }

    public async Task UpdateDeviceStateAsync(DeviceBase device) {
        var connector = device as EdgeConnector;
        logger.Info(ResourceStrings.Lookup(32167), connector);
        // Resetting LastSeen makes a failed keep-alive count as stale until the device is heard
        // from again.
        connector.LastSeen = DateTimeOffset.MinValue;
        await connectionManager.RegisterAsync(device, connectionTimeout, false);
        // A successful keep-alive registers the device at medium range and starts its session.
        // Otherwise the device is marked unreachable.
        if (await connector.KeepAliveAsync(AppConstants.StartDelay)) {
            logger.Info(ResourceStrings.Lookup(31914) + connector);
            await Protocol.RegisterDeviceAsync(connector, false);
            await Protocol.DeviceKey.SetRangeAsync(connector, connector.DeviceId, RegistryDevice.Range.Medium, null);
            await connector.ActivateAsync(connector.GetExtraInfo());
        } else {
            await Protocol.DeviceKey.SetRangeAsync(connector, connector.DeviceId, RegistryDevice.Range.Unreachable, null);
        }
    }

    public async Task ForgetDeviceAsync(DeviceBase device) {
        var connector = device as EdgeConnector;
        logger.Info(ResourceStrings.Lookup(32204), connector);
        await connectionManager.UnregisterAsync(device);
    }

    public async Task<InvokeProtocolActionResponse> QueryDeviceAsync(TargetedActionCommand query) {
        var action = query as DeviceIdActionCommand;
        var response = action.CreateRequest();
        using (await receiverMutex.LockAsync()) {
            // The command text is used as the device id. An unknown id produces an error response
            // instead of data.
            if (knownDevices.ContainsKey(action.Command)) {
                var data = response.Data = new JObject();
                data[ResourceStrings.Lookup(32009)] = await knownDevices[action.Command].GetDeviceInfoAsync();
            } else {
                response.Error = new NetworkError(ResourceStrings.Lookup(32058) + action.Command + ResourceStrings.Lookup(32063), false);
            }
        }
        return response;
    }

    async Task ScanDevicesAsync(PageListener listener, CancellationToken token) {
        await listener.RequestPagesAsync(ResourceStrings.Lookup(17700), SsdpConstants.TimeToLive, Protocol.Config.Profile.TertiaryInterval, token);
        using (await receiverMutex.LockAsync()) {
            foreach (var device in knownDevices.Values) {
                if (device.Online && device.IsEnabled) {
                    // One probe per device at a time. ContinueProbeAsync removes the entry when it
                    // finishes, so the device can be probed again in a later scan.
                    if (DateTimeOffset.Now > device.LastSeen.Add(StaleThreshold) && !restartScanningTasks.ContainsKey(device.DeviceId)) {
                        logger.Info(device + ResourceStrings.Lookup(32102));
                        restartScanningTasks.TryAdd(device.DeviceId, device.KeepAliveAsync(AppConstants.StartDelay).ContinueWith(probe => ContinueProbeAsync(device, probe)).Unwrap());
                    }
                }
            }
        }
    }

    async Task ContinueProbeAsync(EdgeConnector device, Task<bool> probe) {
        // A failed probe or registry call is logged here, so the entry is still removed and
        // StopAsync, which awaits these tasks, does not fail on it.
        try {
            if (probe.Result) {
                await Protocol.RegisterDeviceAsync(device, false);
                await Protocol.DeviceKey.SetRangeAsync(device, device.DeviceId, RegistryDevice.Range.Medium, null);
            } else if (device.Online && device.IsEnabled && DateTimeOffset.Now > device.LastSeen.Add(StaleThreshold)) {
                logger.Info(ResourceStrings.Lookup(32070) + device + ResourceStrings.Lookup(11387) + (DateTimeOffset.Now - device.LastSeen) + ResourceStrings.Lookup(32112));
                await device.SetReachableAsync(false, null);
                await Protocol.DeviceKey.SetRangeAsync(device, device.DeviceId, RegistryDevice.Range.Unreachable, null);
            }
        }
        catch (Exception e) {
            logger.Error("Exception in ContinueProbeAsync: " + e);
        }
        restartScanningTasks.TryRemove(device.DeviceId, out Task removed);
    }

    async Task RetrySecondaryAsync(object state, CancellationToken token) {
        // A cancelled run does not scan.
        if (!token.IsCancellationRequested) {
            await ScanDevicesAsync(noticeListener, token);
        }
    }
}
