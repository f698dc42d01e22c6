/*
 * Tracks nearby Bluetooth LE devices through Android's scan APIs and sorts each one into
 * confirmed, candidate or failed dictionaries, then verifies candidates one at a time.
 * Configuration acquires the shared controller, rewrites the JSON cache without expired entries
 * and starts scanning, and adapter state events later restart or shut the scan down. Standard, LE
 * and legacy scan results reach HandleDeviceAsync on the thread pool, which files the device under
 * deviceLock and then calls ScheduleNextValidationAsync. That method picks the best candidate,
 * runs ValidateDeviceAsync and calls itself again after each run until the session token is
 * cancelled. DiscoverDeviceAsync ends that validation session while connections are in progress
 * and resets it when the last one finishes, and scanLock keeps start, shutdown and emergency scans
 * from overlapping.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using ScanMode = Android.Bluetooth.LE.ScanMode;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Util;

internal sealed class BleDeviceScanner : ActionProtocol
{
    /// <summary>
    /// Chooses which Android scan StartScan and StopScan drive: ModernScan and EmergencyScan each
    /// have their own callback, while FilteredScan and UnfilteredScan share LeScanCallback and
    /// differ only in whether address filters are built.
    /// </summary>
    enum ScanStage
    {
        ModernScan,
        FilteredScan,
        UnfilteredScan,
        EmergencyScan,
    }

    /// <summary>
    /// Tells HandleDeviceAsync where a sighting came from; only Advertisement changes the handling
    /// there, adding an RSSI range update and the two-sighting rule for unknown devices.
    /// </summary>
    enum ScanOrigin
    {
        Scan,
        Advertisement,
        Bonded,
    }

    static readonly Logger logger = Logger.GetInstance(ResourceStrings.Lookup(39602), ResourceStrings.Lookup(7670));

    /// <summary>
    /// Power each scan stage was last started with; StopScan sets it back to the default value
    /// unless keepPower is passed.
    /// </summary>
    PowerState.PowerStateKind standardScanPower;
    PowerState.PowerStateKind leScanPower;
    PowerState.PowerStateKind emergencyScanPower;
    /// <summary>
    /// Read from the protocol config; outside discovery, ValidateDeviceAsync then fails nameless
    /// devices whose address is not among the protocol devices, without trying to verify them.
    /// </summary>
    bool skipUnnamedDevices;
    /// <summary>
    /// Serializes StartScanningAsync, ShutdownAsync and RunEmergencyScan, so a shutdown waits for a
    /// running emergency scan to end.
    /// </summary>
    AsyncLock scanLock = new AsyncLock();
    /// <summary>
    /// Cancelled by ShutdownAsync; after that, HandleDeviceAsync closes sessions instead of
    /// tracking them and RunScanAsync returns without scanning.
    /// </summary>
    CancellationTokenSource scanCts;
    CancellationToken scanToken;
    /// <summary>
    /// Guards the three device dictionaries together with pendingValidation, sessionEnded and
    /// activeConnectionCount.
    /// </summary>
    readonly AsyncLock deviceLock = new AsyncLock();
    /// <summary>
    /// The session token goes to TryVerifyAsync; EndSessionAsync cancels it to abort the running
    /// verification and stop the validation chain. It stays None until ResetSession first creates a
    /// source.
    /// </summary>
    CancellationTokenSource sessionCts;
    CancellationToken sessionToken = CancellationToken.None;
    /// <summary>
    /// The single running validation task; while it is non-null, ScheduleNextValidationAsync starts
    /// nothing, so at most one device is verified at a time.
    /// </summary>
    Task pendingValidation;
    /// <summary>
    /// Set by EndSessionAsync and cleared by ResetSession; while it is set, HandleDeviceAsync
    /// ignores sightings and no validation is scheduled.
    /// </summary>
    bool sessionEnded;
    /// <summary>
    /// Set once StartScanningAsync has built the handler thread; RunScanAsync waits on it before it
    /// scans.
    /// </summary>
    AsyncManualResetEvent startedEvent = new AsyncManualResetEvent();
    /// <summary>
    /// Looper thread created on each start; shutdown clears its queued messages and quits it.
    /// </summary>
    HandlerThread handlerThread;
    public Handler callbackHandler;
    AsyncLock adapterStateLock = new AsyncLock();
    /// <summary>
    /// Number of DiscoverDeviceAsync calls in progress; the first one ends the validation session
    /// and the last one resets it.
    /// </summary>
    int activeConnectionCount;

    private BluetoothController Controller { get; set; }

    private JsonFileStore Store { get; set; }

    /// <summary>
    /// The three relays exist only on API 21 and above; below that the constructor creates only
    /// LegacyCallback.
    /// </summary>
    private ScanCallbackRelay StandardScanCallback { get; set; }

    private ScanCallbackRelay LeScanCallback { get; set; }

    private ScanCallbackRelay EmergencyScanCallback { get; set; }

    private LegacyScanCallback LegacyCallback { get; set; }

    /// <summary>
    /// Devices that passed TryVerifyAsync. HandleDeviceAsync inserts under the upper-cased address,
    /// while validation moves entries by session.Name, and DescribeDevice answers only for entries
    /// in this dictionary.
    /// </summary>
    private ConcurrentDictionary<string, LeDeviceSession> ConfirmedDevices { get; } = new ConcurrentDictionary<string, LeDeviceSession>();

    /// <summary>
    /// Devices seen but not yet verified; ScheduleNextValidationAsync picks from here and
    /// EndDiscoverySessionLockedAsync empties it.
    /// </summary>
    private ConcurrentDictionary<string, LeDeviceSession> CandidateDevices { get; } = new ConcurrentDictionary<string, LeDeviceSession>();

    /// <summary>
    /// Devices that failed verification or were skipped as unnamed. HandleDeviceAsync won't add
    /// them as candidates again until OnFailedDeviceExpired or ClearFailedScannedDevices removes
    /// them.
    /// </summary>
    private ConcurrentDictionary<string, LeDeviceSession> FailedDevices { get; } = new ConcurrentDictionary<string, LeDeviceSession>();

    /// <summary>
    /// One-shot timers, one per failed address, that fire after LogRetention and drop the failed
    /// entry.
    /// </summary>
    private ConcurrentDictionary<string, Timer> FailedTimers { get; } = new ConcurrentDictionary<string, Timer>();

    /// <summary>
    /// Remembers unknown advertisers seen once; a second sighting while the timer is pending
    /// creates a session, and an expired timer removes and disposes itself.
    /// </summary>
    private ConcurrentDictionary<string, Timer> AdvertisementTimers { get; } = new ConcurrentDictionary<string, Timer>();

    /// <summary>
    /// Only non-verbose messages reach the logger; verbose text is built and then dropped.
    /// </summary>
    void Log(string message, bool verbose = false)
    {
        var text = ResourceStrings.Lookup(40426) + message;
        if (!verbose)
            logger.Debug(text);
    }

    /// <summary>
    /// Under scanLock, builds the callback thread, opens a validation session and starts the
    /// ModernScan before calling the base StartAsync. When anything throws, only the handler thread
    /// is torn down and the error is logged, not rethrown.
    /// </summary>
    private async Task StartScanningAsync()
    {
        using (await this.scanLock.LockAsync())
        {
            try
            {
                // Makes repeated calls, such as from configuration and then from an adapter-on
                // event, do nothing after the first one.
                if (this.IsStarted || !this.Controller.IsEnabled)
                    return;

                this.handlerThread = new HandlerThread(ResourceStrings.Lookup(40901));
                this.handlerThread.Start();
                this.callbackHandler = new Handler(this.handlerThread.Looper);
                // Releases RunScanAsync, which waits on this event before it starts scanning.
                this.startedEvent.Set();

                // Gives validation a fresh cancellable token and clears sessionEnded before any
                // scan result can arrive.
                await this.ResetSessionLockedAsync();

                // A new source is needed on each start because ShutdownAsync cancels and disposes
                // the previous one.
                this.scanCts = new CancellationTokenSource();
                this.scanToken = this.scanCts.Token;
                // Booting power maps to opportunistic mode on API 23 and above and to low power
                // below that (see StartScan).
                this.StartScan(ScanStage.ModernScan, PowerState.PowerStateKind.Booting);

                await this.StartAsync(null);
            }
            catch (Exception ex)
            {
                logger.Error(ResourceStrings.Lookup(26511) + ex);
                this.callbackHandler?.RemoveCallbacksAndMessages(null);
                this.handlerThread?.Quit();
            }
        }
    }

    /// <summary>
    /// Shuts down in order: base protocol, scans, then scanCts, so that late results get closed.
    /// Next the session ends, peripherals close, timers are disposed, the dictionaries are cleared
    /// and the handler quits. Exceptions are logged and not rethrown.
    /// </summary>
    private async Task ShutdownAsync(ProtocolError error = null)
    {
        try
        {
            using (await this.scanLock.LockAsync())
            {
                if (!this.IsStarted)
                    return;

                await this.StopAsync(error);

                // The scanners are only asked to stop while the adapter reports enabled; during an
                // adapter turn-off this step is skipped.
                if (this.Controller.IsEnabled)
                {
                    this.StopScan(ScanStage.UnfilteredScan, false);
                    this.StopScan(ScanStage.FilteredScan, false);
                    this.StopScan(ScanStage.ModernScan, false);
                    this.StopScan(ScanStage.EmergencyScan, false);
                }

                // From here on HandleDeviceAsync closes any session it would otherwise keep, so no
                // new device enters the dictionaries cleared below.
                this.scanCts.Cancel();
                this.scanCts.Dispose();

                // Waits for the running validation, so it can't move a device between dictionaries
                // after they are cleared.
                await this.EndSessionAsync();

                var closing = new List<Task>();
                foreach (var session in this.ConfirmedDevices.Values)
                    closing.Add(session.Peripheral.CloseAsync(true, false));
                foreach (var session in this.CandidateDevices.Values)
                    closing.Add(session.Peripheral.CloseAsync(true, false));
                foreach (var session in this.FailedDevices.Values)
                    closing.Add(session.Peripheral.CloseAsync(true, false));
                // Confirmed, candidate and failed peripherals are closed concurrently and awaited
                // together.
                await Task.WhenAll(closing);

                foreach (var timer in this.AdvertisementTimers.Values)
                    timer.Dispose();
                this.AdvertisementTimers.Clear();

                foreach (var timer in this.FailedTimers.Values)
                    timer.Dispose();
                this.FailedTimers.Clear();

                this.CandidateDevices.Clear();
                this.ConfirmedDevices.Clear();
                this.FailedDevices.Clear();

                this.callbackHandler.RemoveCallbacksAndMessages(null);
                this.handlerThread.Quit();
            }
        }
        catch (Exception ex)
        {
            logger.Error(ResourceStrings.Lookup(19207) + ex);
        }
    }

    /// <summary>
    /// Opens the JSON store and writes it back, keeping only entries whose CreatedAt is younger
    /// than CacheExpiry. Entries that fail to deserialize are dropped silently, and any other error
    /// is logged and returns null; callers check for null before they use Store.
    /// </summary>
    private async Task<JsonFileStore> LoadSettingsAsync()
    {
        try
        {
            var store = new JsonFileStore(ResourceStrings.Lookup(40955));
            var document = await store.GetDocumentAsync();
            // Local time, matching the DateTime.Now that the write paths store in CreatedAt.
            var now = DateTime.Now;
            var retained = new JObject();

            foreach (var entry in document)
            {
                try
                {
                    var cacheObject = entry.Value.ToObject<DiscoveredDeviceCacheObject>(store.Serializer);
                    if (now.Subtract(cacheObject.CreatedAt) < AppConstants.CacheExpiry)
                        retained[entry.Key] = entry.Value;
                }
                catch
                {
                }
            }

            await store.SetDocumentAsync(retained);
            return store;
        }
        catch (Exception ex)
        {
            logger.Error(ResourceStrings.Lookup(40723) + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Writes the store back without the entries marked Failed; entries that fail to deserialize
    /// are dropped too.
    /// </summary>
    private async Task PruneFailedDevicesAsync()
    {
        var document = await this.Store.GetDocumentAsync();
        var retained = new JObject();

        foreach (var entry in document)
        {
            try
            {
                if (!entry.Value.ToObject<DiscoveredDeviceCacheObject>(this.Store.Serializer).Failed)
                    retained[entry.Key] = entry.Value;
            }
            catch
            {
            }
        }

        await this.Store.SetDocumentAsync(retained);
    }

    /// <summary>
    /// On API 23 and above, throws a SessionError when the runtime permission is denied. It then
    /// acquires the shared controller and subscribes to its events before loading the cache and
    /// starting the scan.
    /// </summary>
    protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
    {
        if ((int)Build.VERSION.SdkInt >= 23 &&
            AppHost.AppContext.CheckSelfPermission(ResourceStrings.Lookup(9299)) == Permission.Denied)
        {
            throw new LanriLioException(new SessionError(ResourceStrings.Lookup(26530), false));
        }

        this.Controller = BluetoothController.Acquire();
        this.Controller.AdapterStateChanged += this.OnAdapterStateChanged;
        this.Controller.DeviceStatusChanged += this.OnDeviceStatusChanged;

        // The flag keeps its previous value when the key is absent; the cast throws when the value
        // isn't a boolean.
        if (cmd.protocolConfig?[ResourceStrings.Lookup(40765)] != null)
            this.skipUnnamedDevices = (bool)cmd.protocolConfig[ResourceStrings.Lookup(40765)];

        // The store is loaded before scanning, so the first results can already consult the cache.
        this.Store = await this.LoadSettingsAsync();
        await this.StartScanningAsync();

        return new ConfigureProtocolResponse(cmd);
    }

    protected override async Task UnconfigureAsyncLocked()
    {
        // Unsubscribing first keeps an adapter-on event from restarting the scan during shutdown.
        this.Controller.AdapterStateChanged -= this.OnAdapterStateChanged;
        this.Controller.DeviceStatusChanged -= this.OnDeviceStatusChanged;

        await this.ShutdownAsync(null);

        this.Store?.Dispose();
        // Pairs with the Acquire call in ConfigureAsyncLocked.
        BluetoothController.Release();
        this.Controller = null;
    }

    /// <summary>
    /// Only connect events are handled. The device enters as Scan origin with RSSI 0, so there is
    /// no range update and no two-sighting rule.
    /// </summary>
    void OnDeviceStatusChanged(object sender, BluetoothController.DeviceConnectionEventArgs e)
    {
        if (!e.IsConnected)
            return;

        TaskExtensions2.ObserveExceptions(this.HandleDeviceAsync(e.Device, ScanOrigin.Scan, 0, null), true);
    }

    /// <summary>
    /// The handler is async void, so every exception is caught and logged here; adapterStateLock
    /// keeps overlapping state events from interleaving start and shutdown.
    /// </summary>
    async void OnAdapterStateChanged(object sender, BluetoothController.AdapterStateChangedEventArgs e)
    {
        try
        {
            using (await this.adapterStateLock.LockAsync())
            {
                // Turning On calls StartScanningAsync, and starting to turn off calls ShutdownAsync.
                // StartScanningAsync returns at once unless the adapter reports enabled.
                if (e.NewState == State.On && e.PreviousState != State.On)
                {
                    logger.Debug(ResourceStrings.Lookup(39084));
                    await this.StartScanningAsync();
                }
                else if (e.NewState == State.TurningOff && e.PreviousState != State.TurningOff)
                {
                    logger.Debug(ResourceStrings.Lookup(40790));
                    await this.ShutdownAsync(null);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error(ResourceStrings.Lookup(40778) + ex);
        }
    }

    /// <summary>
    /// Throws below API 18, without the LE feature, or without an adapter. Below API 21 only the
    /// legacy callback is wired up, and from 21 on each of the three relays routes to its own
    /// handlers.
    /// </summary>
    public BleDeviceScanner(ProtocolHost host) : base(host)
    {
        if ((int)Build.VERSION.SdkInt < 18)
        {
            throw new InvalidOperationException(
                "Platform doesn't support bluetooth scanning. (SDK: " + Build.VERSION.SdkInt);
        }

        if (!AppHost.AppContext.PackageManager.HasSystemFeature(PackageManager.FeatureBluetoothLe))
        {
            throw new InvalidOperationException("Platform doesn't support Bluetooth LE");
        }

        if (((BluetoothManager)AppHost.AppContext.GetSystemService(Context.BluetoothService)).Adapter == null)
        {
            throw new InvalidOperationException("Platform doesn't have a bluetooth adapter");
        }

        if ((int)Build.VERSION.SdkInt < 21)
        {
            this.LegacyCallback = new LegacyScanCallback();
            this.LegacyCallback.ScanResultReceived += this.OnLegacyScanResult;
            return;
        }

        this.StandardScanCallback = new ScanCallbackRelay();
        this.StandardScanCallback.ScanFailed += this.OnStandardScanFailed;
        this.StandardScanCallback.ScanResultReceived += this.OnStandardScanResult;

        this.LeScanCallback = new ScanCallbackRelay();
        this.LeScanCallback.ScanFailed += this.OnLeScanFailed;
        this.LeScanCallback.ScanResultReceived += this.OnLeScanResult;

        this.EmergencyScanCallback = new ScanCallbackRelay();
        this.EmergencyScanCallback.ScanFailed += this.OnEmergencyScanFailed;
        this.EmergencyScanCallback.ScanResultReceived += this.OnEmergencyScanResult;
    }

    /// <summary>
    /// ModernScan results count as Scan origin, so unknown devices are accepted on the first
    /// sighting and get no range update; Task.Run moves the work off the callback thread.
    /// </summary>
    void OnStandardScanResult(object sender, ScanResult result)
    {
        Task.Run(() => TaskExtensions2.ObserveExceptions(this.HandleDeviceAsync(result.Device, ScanOrigin.Scan, result.Rssi, result), true));
    }

    /// <summary>
    /// Treated as an advertisement, but with no ScanResult, so the connectability check and the
    /// IsConnectable update are skipped.
    /// </summary>
    void OnLegacyScanResult(object sender, LegacyScanCallback.LegacyScanArgs args)
    {
        Task.Run(() => TaskExtensions2.ObserveExceptions(this.HandleDeviceAsync(args.Device, ScanOrigin.Advertisement, args.Rssi, null), true));
    }

    void OnLeScanResult(object sender, ScanResult result)
    {
        Task.Run(() => TaskExtensions2.ObserveExceptions(this.HandleDeviceAsync(result.Device, ScanOrigin.Advertisement, result.Rssi, result), true));
    }

    void OnLeScanFailed(object sender, ScanFailure failure)
    {
        logger.Error("Failed to start bluetooth scan: " + failure);
    }

    void OnStandardScanFailed(object sender, ScanFailure failure)
    {
        logger.Error("Failed to start bluetooth scan: " + failure);
    }

    /// <summary>
    /// Emergency results skip device tracking entirely and only record an event through DeviceKey.
    /// </summary>
    void OnEmergencyScanResult(object sender, ScanResult result)
    {
        Task.Run(() => TaskExtensions2.ObserveExceptions(this.RecordEmergencyAdvertisementAsync(result.Device), true));
    }

    private async Task RecordEmergencyAdvertisementAsync(BluetoothDevice device)
    {
        var address = device.Address.ToUpper();
        await this.DeviceKey.LogEventAsync(this, DateTimeOffset.Now, address, null);
    }

    void OnEmergencyScanFailed(object sender, ScanFailure failure)
    {
        logger.Error("Failed to start bluetooth le scan: " + failure);
    }

    /// <summary>
    /// The caller must hold deviceLock. The session moves from candidates to failed, a Failed entry
    /// is cached with the current time, and a one-shot timer is armed; an infinite period means it
    /// fires once, after LogRetention.
    /// </summary>
    private async Task MarkDeviceFailedAsync(LeDeviceSession session)
    {
        this.Log("Scan timeout for " + session.Name, true);
        this.CandidateDevices.TryRemove(session.Name, out _);
        this.FailedDevices.TryAdd(session.Name, session);

        if (this.Store != null)
        {
            var cacheObject = new DiscoveredDeviceCacheObject()
            {
                Failed = true,
                CreatedAt = DateTime.Now,
            };
            await this.Store.SetValueAsync(session.Name, cacheObject);
        }

        var timeout =
            new Timer(this.OnFailedDeviceExpired, session.Name, AppConstants.LogRetention, TimeSpan.FromMilliseconds(Timeout.Infinite));
        this.FailedTimers[session.Name] = timeout;
    }

    /// <summary>
    /// Takes deviceLock for callers that don't already hold it, such as the unnamed-device branch
    /// of ValidateDeviceAsync.
    /// </summary>
    private async Task MarkDeviceFailedLockedAsync(LeDeviceSession session)
    {
        using (await this.deviceLock.LockAsync())
        {
            await this.MarkDeviceFailedAsync(session);
        }
    }

    /// <summary>
    /// TryVerifyAsync runs outside deviceLock so scanning can go on; the result is applied under
    /// the lock. On success the device moves to confirmed, its identity is cached and
    /// UpdateDeviceAsync starts. On failure its priority drops and it may be marked failed.
    /// </summary>
    private async Task<bool> ValidateDeviceAsync(LeDeviceSession session)
    {
        if (!this.IsDiscovering && this.skipUnnamedDevices && string.IsNullOrEmpty(session.DisplayName) &&
            !this.GetProtocolDevices().Values.Any(d => (string)d[ResourceStrings.Lookup(7104)][ResourceStrings.Lookup(9557)] == session.Name))
        {
            await this.MarkDeviceFailedLockedAsync(session);
            return false;
        }

        this.Log(ResourceStrings.Lookup(40813) + session.DisplayName + ResourceStrings.Lookup(36999) + session.Name + ResourceStrings.Lookup(20993));

        var valid = await session.TryVerifyAsync(null, this.sessionToken);

        using (await this.deviceLock.LockAsync())
        {
            if (valid)
            {
                this.CandidateDevices.TryRemove(session.Name, out _);
                this.ConfirmedDevices.TryAdd(session.Name, session);

                if (this.Store != null)
                {
                    var device = new DiscoveredDeviceCacheObject()
                    {
                        Failed = false,
                        HwId = session.HwId,
                        Manufacturer = session.Manufacturer,
                        ModelNumber = session.ModelNumber,
                        CreatedAt = DateTime.Now
                    };
                    await this.Store.SetValueAsync(session.Name, device);
                }

                this.Log(ResourceStrings.Lookup(37003) + (valid ? ResourceStrings.Lookup(37044) : ResourceStrings.Lookup(37005)) +
                         ResourceStrings.Lookup(37026) + session.DisplayName + ResourceStrings.Lookup(36999) + session.Name + ResourceStrings.Lookup(20993));
                TaskExtensions2.ObserveExceptions(this.UpdateDeviceAsync(session, false), true);
            }
            else
            {
                // Lowers the device in the ordering: a new session starts at 1000, so after two
                // failed attempts it sits at 980, below fresh candidates whose earlier sort keys
                // tie with it.
                session.Priority -= 10;
                // The device is marked failed only when PairAttempt is above 3, for example 4;
                // otherwise it stays a candidate and can be picked again.
                if (session.PairAttempt > 3)
                    await this.MarkDeviceFailedAsync(session);
            }

            return valid;
        }
    }

    /// <summary>
    /// Under deviceLock, returns when the session has ended or a validation is already running.
    /// Otherwise it orders the candidates, starts ValidateDeviceAsync on the best one, and the
    /// finally block schedules the next, so the chain runs while candidates remain.
    /// </summary>
    private async Task ScheduleNextValidationAsync()
    {
        using (await this.deviceLock.LockAsync())
        {
            if (this.sessionEnded || this.pendingValidation != null)
                return;

            var protocolDevices = this.GetProtocolDevices();
            IEnumerable<string> knownAddresses = protocolDevices.Values.Select(d => (string)d[ResourceStrings.Lookup(7104)][ResourceStrings.Lookup(9557)]);
            // During discovery, OrderBy puts devices that are not yet protocol devices first
            // (false sorts before true); outside discovery connectable devices lead, then known
            // ones. Example: known A and unknown B with equal other keys give B first during
            // discovery and A first otherwise.
            var ordered = this.IsDiscovering
                ? this.CandidateDevices.Values.OrderBy(d => knownAddresses.Contains(d.Name))
                    .ThenByDescending(d => !string.IsNullOrEmpty(d.DisplayName))
                    .ThenByDescending(d => d.Priority)
                    .ThenByDescending(d => d.LastSeen)
                    .ThenByDescending(d => d.Rssi)
                : this.CandidateDevices.Values.OrderByDescending(d => d.IsConnectable)
                    .ThenByDescending(d => knownAddresses.Contains(d.Name))
                    .ThenByDescending(d => !string.IsNullOrEmpty(d.DisplayName))
                    .ThenByDescending(d => d.Priority)
                    .ThenByDescending(d => d.LastSeen)
                    .ThenByDescending(d => d.Rssi);
            // ordered is a lazy query, so Count and First each evaluate it against the current
            // dictionary contents.
            if (ordered.Count() == 0) return;
            var next = ordered.First();

            var list = ResourceStrings.Lookup(10127) + string.Join(ResourceStrings.Lookup(11387), ordered.Select(d => d.Name)) + ResourceStrings.Lookup(12016);

            this.Log($"ScheduleDelayedStart: {list}. Will be delayed.", true);
            // The assignment happens under deviceLock, so a concurrent caller sees a non-null task
            // and returns.
            this.pendingValidation = Task.Run(async () =>
            {
                var valid = false;
                try
                {
                    valid = await this.ValidateDeviceAsync(next);
                }
                finally
                {
                    // Clearing under the lock pairs with the check at the top, so a new chain step
                    // can't start until this one has released its slot.
                    using (await this.deviceLock.LockAsync())
                    {
                        this.pendingValidation = null;
                        if (valid)
                        {
                            var confirmed = ResourceStrings.Lookup(10127) +
                                            string.Join(ResourceStrings.Lookup(11387), this.ConfirmedDevices.Select(p => p.Value.Name)) +
                                            ResourceStrings.Lookup(12016);
                            this.Log(ResourceStrings.Lookup(37029) + confirmed);
                        }
                    }

                    // After cancellation the chain stops here; ResetSession later starts a new
                    // one.
                    if (!this.sessionToken.IsCancellationRequested)
                        TaskExtensions2.ObserveExceptions(this.ScheduleNextValidationAsync(), true);
                }
            });
        }
    }

    /// <summary>
    /// Connects with a SettleDelay timeout and returns false on any failure or timeout. Around the
    /// connection, the first concurrent caller ends the validation session and the last one resets
    /// it.
    /// </summary>
    public async Task<bool> DiscoverDeviceAsync(GattConnection device, bool needsToWakeBluetooth)
    {
        Task sessionEnd = null;
        using (await this.deviceLock.LockAsync())
        {
            if (this.activeConnectionCount == 0) sessionEnd = this.EndSessionAsync();
            ++this.activeConnectionCount;
        }

        // Awaited outside deviceLock because the pending validation takes deviceLock in
        // ValidateDeviceAsync and in its finally block; waiting for it while holding the lock
        // would deadlock.
        if (sessionEnd != null)
            await sessionEnd;

        try
        {
            try
            {
                using (var cts = new CancellationTokenSource(AppConstants.SettleDelay))
                {
                    var connected = await device.ConnectAsync(needsToWakeBluetooth, cts.Token);

                    // After a wake-up connect, the method waits another CheckInterval before it
                    // reports the result.
                    if (needsToWakeBluetooth) await Task.Delay(AppConstants.CheckInterval);

                    return connected;
                }
            }
            catch
            {
                return false;
            }
        }
        finally
        {
            using (await this.deviceLock.LockAsync())
            {
                --this.activeConnectionCount;
                if (this.activeConnectionCount == 0) this.ResetSession();
            }
        }
    }

    /// <summary>
    /// Callers hold deviceLock. The method swaps in a fresh token, clears sessionEnded and starts
    /// scheduling without awaiting; that call waits for deviceLock itself and proceeds once the
    /// caller releases it.
    /// </summary>
    void ResetSession()
    {
        this.sessionCts = new CancellationTokenSource();
        this.sessionToken = this.sessionCts.Token;

        this.sessionEnded = false;
        TaskExtensions2.ObserveExceptions(this.ScheduleNextValidationAsync(), true);
    }

    /// <summary>
    /// Takes no lock and is called outside deviceLock. The source and task are captured before
    /// cancelling; the running validation is awaited so its finally has run before the source is
    /// disposed.
    /// </summary>
    private async Task EndSessionAsync()
    {
        this.sessionEnded = true;
        var cts = this.sessionCts;
        var pending = this.pendingValidation;
        cts?.Cancel();
        if (pending != null)
            await pending;
        cts?.Dispose();
    }

    private async Task ResetSessionLockedAsync()
    {
        using (await this.deviceLock.LockAsync())
        {
            this.ResetSession();
        }
    }

    /// <summary>
    /// Looks the address up in the confirmed, candidate and failed sets and builds a session for a
    /// device not found. Then, under deviceLock, it updates connectability and range, refreshes a
    /// confirmed device or adds a candidate, and closes any session it didn't store. Scheduling
    /// runs after the lock is released.
    /// </summary>
    private async Task HandleDeviceAsync(BluetoothDevice device, ScanOrigin origin, int rssi = 0, ScanResult scanResult = null)
    {
        var address = device.Address.ToUpper();
        var discovered = false;

        using (await this.deviceLock.LockAsync())
        {
            if (this.sessionEnded)
                return;

            LeDeviceSession session;
            if (!(this.ConfirmedDevices.TryGetValue(address, out session) ||
                  this.CandidateDevices.TryGetValue(address, out session) ||
                  this.FailedDevices.TryGetValue(address, out session)))
            {
                // Lazy query of protocol devices with this address; each Count call evaluates it
                // again.
                var found = this.GetProtocolDevices().Values.Where(d => (string)d[ResourceStrings.Lookup(7104)][ResourceStrings.Lookup(9557)] == address);
                if (origin == ScanOrigin.Advertisement && found.Count() == 0)
                {
                    // On API 26 and above, a non-connectable advertisement from an unknown device
                    // is ignored.
                    if (scanResult != null && Build.VERSION.SdkInt >= BuildVersionCodes.O && !scanResult.IsConnectable)
                        return;

                    // The first sighting only arms the timer and returns; a second one while the
                    // timer is still pending disposes it and goes on to create a session.
                    if (!this.AdvertisementTimers.TryGetValue(address, out var t))
                    {
                        t = new Timer(state =>
                        {
                            if (this.AdvertisementTimers.TryRemove((string)state, out var expired))
                                expired.Dispose();
                        }, address, AppConstants.ActiveIdleTimeout, TimeSpan.FromMilliseconds(Timeout.Infinite));
                        this.AdvertisementTimers[address] = t;
                        return;
                    }

                    t.Dispose();
                }

                session = new LeDeviceSession(new GattConnection(device, this), this);
                // New sessions start at priority 1000, and each failed verification lowers it by
                // 10.
                session.Priority = 1000;

                DiscoveredDeviceCacheObject cacheObject = null;
                if (this.Store != null)
                    cacheObject = await this.Store.TryGetValueAsync<DiscoveredDeviceCacheObject>(address);

                // Marks a device that is unknown to the protocol, has no successful cache entry
                // and is seen outside discovery; it is not added as a candidate, so
                // CloseIfUntrackedAsync closes it. During discovery the same device becomes a
                // candidate.
                if ((cacheObject == null || cacheObject.Failed) && found.Count() == 0 && !this.IsDiscovering)
                    discovered = true;
            }

            // Each advertisement that reports connectability (API 26 and above) updates it for the
            // candidate ordering.
            if (scanResult != null && Build.VERSION.SdkInt >= BuildVersionCodes.O)
                session.IsConnectable = scanResult.IsConnectable;

            if (origin == ScanOrigin.Advertisement)
            {
                // RSSI buckets: above -50 is Near (for example -45), -50 down to -89 is Medium
                // (-70), and -90 or lower is Far (-95).
                var signal = (short)rssi;
                if (signal > -50)
                {
                    TaskExtensions2.ObserveExceptions(this.DeviceKey.SetRangeAsync(session, address, RegistryDevice.Range.Near, signal), true);
                }
                else if (signal > -90)
                {
                    TaskExtensions2.ObserveExceptions(this.DeviceKey.SetRangeAsync(session, address, RegistryDevice.Range.Medium, signal), true);
                }
                else
                {
                    TaskExtensions2.ObserveExceptions(this.DeviceKey.SetRangeAsync(session, address, RegistryDevice.Range.Far, signal), true);
                }
            }

            // After shutdown the session is closed unless it is already stored, and the device is
            // not tracked.
            if (this.scanToken.IsCancellationRequested)
            {
                await this.CloseIfUntrackedAsync(session);
                return;
            }

            if (this.ConfirmedDevices.ContainsKey(address))
                TaskExtensions2.ObserveExceptions(this.UpdateDeviceAsync(this.ConfirmedDevices[address], false), true);
            else if (!discovered && !this.FailedDevices.ContainsKey(address))
                this.CandidateDevices.TryAdd(address, session);

            await this.CloseIfUntrackedAsync(session);
        }

        TaskExtensions2.ObserveExceptions(this.ScheduleNextValidationAsync(), true);
    }

    /// <summary>
    /// Closes the session unless the very same session object is stored under its device address in
    /// one of the three dictionaries.
    /// </summary>
    private async Task CloseIfUntrackedAsync(LeDeviceSession session)
    {
        var address = session.Peripheral.Device.Address;
        if ((this.ConfirmedDevices.TryGetValue(address, out var existing) ||
             this.CandidateDevices.TryGetValue(address, out existing) ||
             this.FailedDevices.TryGetValue(address, out existing))
            && session.Equals(existing))
            return;

        await session.Peripheral.CloseAsync(true, false);
    }

    /// <summary>
    /// Skipped when the store failed to load.
    /// </summary>
    protected override async Task BeginDiscoverySessionLockedAsync()
    {
        if (this.Store == null) return;

        await this.PruneFailedDevicesAsync();
    }

    /// <summary>
    /// Only candidates are closed and cleared at the end of discovery; confirmed and failed devices
    /// stay.
    /// </summary>
    protected override async Task EndDiscoverySessionLockedAsync()
    {
        using (await this.deviceLock.LockAsync())
        {
            foreach (var session in this.CandidateDevices.Values)
                await session.Peripheral.CloseAsync(true, false);

            this.CandidateDevices.Clear();
        }
    }

    /// <summary>
    /// Waits until scanning has started or the token is cancelled, and returns if either token is
    /// cancelled. It feeds bonded dual-mode and LE devices in as Bonded origin. Then it runs the
    /// unfiltered scan while discovering, or the address-filtered one otherwise, until the token is
    /// cancelled.
    /// </summary>
    protected override async Task RunScanAsync(PowerState.PowerStateKind power, CancellationToken token, Func<bool> periodicScansWereCancelled)
    {
        this.Log("Scan started.", true);

        using (var cancellation = new CancellationTokenTaskSource<object>(token))
        {
            // WhenAny doesn't throw on cancellation, so the token checks below decide what
            // happens.
            await Task.WhenAny(this.startedEvent.WaitAsync(), cancellation.Task);

            if (token.IsCancellationRequested)
            {
                this.Log(ResourceStrings.Lookup(36956));
                return;
            }

            if (this.scanToken.IsCancellationRequested)
            {
                logger.Warning(ResourceStrings.Lookup(37267));
                return;
            }

            this.Log(ResourceStrings.Lookup(37302), true);

            foreach (var dev in this.Controller.BondedDevices.Where(d => d.Type == BluetoothDeviceType.Dual || d.Type == BluetoothDeviceType.Le))
                TaskExtensions2.ObserveExceptions(this.HandleDeviceAsync(dev, ScanOrigin.Bonded, 0, null), true);

            this.Log(ResourceStrings.Lookup(37294), true);

            // While discovering, the scan must see devices with any address; otherwise filters
            // limit it to protocol device addresses.
            var stage = this.IsDiscovering ? ScanStage.UnfilteredScan : ScanStage.FilteredScan;
            this.StartScan(stage, power);

            try
            {
                // The task is cancelled when the token is, so TaskCanceledException is the normal
                // way out of the wait.
                await cancellation.Task;
            }
            catch (TaskCanceledException)
            {
            }

            this.StopScan(stage, false);
            this.Log("Scan finished.", true);
        }
    }

    /// <summary>
    /// Hardware emergency scanning requires the adapter to support offloaded filtering.
    /// </summary>
    protected override bool IsHardwareEmergencyScanSupported =>
        this.Controller != null && this.Controller.LocalAdapter != null && this.Controller.LocalAdapter.IsOffloadedFilteringSupported;

    /// <summary>
    /// Runs the manufacturer-data scan at Standby power (low-power mode) under scanLock, then waits
    /// up to the duration again outside the lock. Example: Periodic mode without offload and a 10 s
    /// duration scans for 10 s, stops, then idles 10 s unless cancelled.
    /// </summary>
    protected override async Task RunEmergencyScan(PowerState.PollingMode mode, TimeSpan duration, CancellationToken token)
    {
        if (token.IsCancellationRequested)
            return;

        using (await this.scanLock.LockAsync())
        {
            using (var cancellation = new CancellationTokenTaskSource<object>(token))
            {
                switch (mode)
                {
                    case PowerState.PollingMode.Periodic:
                        this.StartScan(ScanStage.EmergencyScan, PowerState.PowerStateKind.Standby);
                        try
                        {
                            // With hardware offload the periodic scan stays on until cancellation
                            // instead of stopping after the duration.
                            if (this.IsHardwareEmergencyScanSupported)
                            {
                                await cancellation.Task;
                            }
                            else
                            {
                                var completed = await Task.WhenAny(Task.Delay(duration), cancellation.Task);
                                // Awaiting the finished task rethrows the cancellation when the
                                // token won, which the catch below absorbs.
                                await completed;
                            }
                        }
                        catch (TaskCanceledException)
                        {
                        }

                        this.StopScan(ScanStage.EmergencyScan, false);
                        break;

                    case PowerState.PollingMode.Continuous:
                        this.StartScan(ScanStage.EmergencyScan, PowerState.PowerStateKind.Standby);
                        try
                        {
                            await cancellation.Task;
                        }
                        catch (TaskCanceledException)
                        {
                        }

                        this.StopScan(ScanStage.EmergencyScan, false);
                        break;
                }
            }
        }

        try
        {
            await Task.Delay(duration, token);
        }
        catch (TaskCanceledException)
        {
        }
    }

    internal override Task<InvokeProtocolActionResponse> InvokeProtocolActionAsync(TargetedAction action)
    {
        return Task<InvokeProtocolActionResponse>.Factory.StartNew(() => this.DescribeDevice(action));
    }

    /// <summary>
    /// action.Command is the confirmed-device key. An unknown key or a session without HwId returns
    /// a ValidationError. Otherwise the result carries DescribeInfo and, for each GATT service, its
    /// upper-cased UUID, instance and characteristics, each with eight capability flags as
    /// booleans.
    /// </summary>
    private InvokeProtocolActionResponse DescribeDevice(TargetedAction action)
    {
        var response = action.CreateRequest();

        if (!this.ConfirmedDevices.TryGetValue(action.Command, out var session))
        {
            response.Error = new ValidationError(ResourceStrings.Lookup(19348), true);
            return response;
        }

        if (session.HwId == null)
        {
            response.Error = new ValidationError(ResourceStrings.Lookup(37375), true);
            return response;
        }

        var info = new JObject();
        info[ResourceStrings.Lookup(19333)] = session.DescribeInfo();

        var services = new JArray();
        foreach (GattServiceEntry service in session.Peripheral.Services.Values)
        {
            var serviceObject = new JObject();
            var characteristics = new JArray();
            serviceObject[ResourceStrings.Lookup(24686)] = ((ServiceIdentity)service).ServiceUuid.ToString().ToUpper();
            serviceObject[ResourceStrings.Lookup(21537)] = ((ServiceIdentity)service).Instance;

            foreach (DescriptorSet characteristic in service.Characteristics)
            {
                var entry = new JObject();
                entry[ResourceStrings.Lookup(24686)] = new JValue(((ServiceIdentity)characteristic).ServiceUuid.ToString().ToUpper());
                entry[ResourceStrings.Lookup(21537)] = ((ServiceIdentity)characteristic).Instance;
                entry[ResourceStrings.Lookup(37356)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag7));
                entry[ResourceStrings.Lookup(22422)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag1));
                entry[ResourceStrings.Lookup(37130)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag8));
                entry[ResourceStrings.Lookup(37177)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag6));
                entry[ResourceStrings.Lookup(37158)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag5));
                entry[ResourceStrings.Lookup(37161)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag2));
                entry[ResourceStrings.Lookup(37202)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag4));
                entry[ResourceStrings.Lookup(37204)] = new JValue(characteristic.Capabilities.HasFlag(Capabilities.Flag3));
                characteristics.Add(entry);
            }

            serviceObject[ResourceStrings.Lookup(37193)] = characteristics;
            services.Add(serviceObject);
        }

        info[ResourceStrings.Lookup(16956)] = services;
        response.result = info;
        return response;
    }

    /// <summary>
    /// One address filter per protocol device; with no protocol devices the list is empty.
    /// </summary>
    private List<ScanFilter> BuildScanFilters()
    {
        var filters = new List<ScanFilter>();
        foreach (var address in this.GetProtocolDevices().Values.Select(d => (string)d[ResourceStrings.Lookup(7104)][ResourceStrings.Lookup(9557)]))
        {
            var builder = new ScanFilter.Builder();
            builder.SetDeviceAddress(address);
            filters.Add(builder.Build());
        }

        return filters;
    }

    /// <summary>
    /// A default power value makes this a no-op. Power maps to a scan mode and the stage picks the
    /// callback and filters; a missing LeScanner logs a warning and skips the start. Below API 21,
    /// only the Filtered and Unfiltered stages start, through the legacy scan without filters.
    /// </summary>
    void StartScan(ScanStage stage, PowerState.PowerStateKind power)
    {
        if (power == default(PowerState.PowerStateKind))
            return;

        if ((int)Build.VERSION.SdkInt >= 21)
        {
            ScanMode sm;
            switch (power)
            {
                case PowerState.PowerStateKind.Booting:
                    // Booting uses opportunistic mode on API 23 and above and low power below
                    // that.
                    sm = (int)Build.VERSION.SdkInt >= 23 ? ScanMode.Opportunistic : ScanMode.LowPower;
                    break;
                case PowerState.PowerStateKind.Standby:
                    sm = ScanMode.LowPower;
                    break;
                case PowerState.PowerStateKind.Active:
                    sm = ScanMode.LowLatency;
                    break;
                default:
                    sm = ScanMode.Balanced;
                    break;
            }

            var settings = new ScanSettings.Builder().SetScanMode(sm);

            switch (stage)
            {
                case ScanStage.ModernScan:
                    this.standardScanPower = power;

                    // Sticky match mode is only set on API 23 and above.
                    if ((int)Build.VERSION.SdkInt >= 23)
                        settings = settings.SetMatchMode(BluetoothScanMatchMode.Sticky);

                    var scanSettings = settings.Build();
                    var filters = this.BuildScanFilters();

                    var standardScanner = this.Controller.LeScanner;
                    if (standardScanner == null)
                    {
                        logger.Warning("Won't start scanning, il2cpp causes a crash here after logout is performed.");
                        break;
                    }

                    standardScanner.StartScan(filters, scanSettings, this.StandardScanCallback);
                    break;

                case ScanStage.FilteredScan:
                case ScanStage.UnfilteredScan:
                    // Unfiltered passes an empty filter list; Filtered restricts the scan to
                    // protocol device addresses.
                    var leFilters = stage == ScanStage.UnfilteredScan ? new List<ScanFilter>() : this.BuildScanFilters();

                    this.leScanPower = power;

                    if ((int)Build.VERSION.SdkInt >= 23)
                        settings = settings.SetMatchMode(BluetoothScanMatchMode.Sticky);

                    var leSettings = settings.Build();
                    var leScanner = this.Controller.LeScanner;
                    if (leScanner == null)
                    {
                        logger.Warning("Won't start scanning, il2cpp causes a crash here after logout is performed.");
                        break;
                    }

                    leScanner.StartScan(leFilters, leSettings, this.LeScanCallback);
                    break;

                case ScanStage.EmergencyScan:
                    this.emergencyScanPower = power;

                    var emergencySettings = settings.Build();
                    var filterBuilder = new ScanFilter.Builder();
                    filterBuilder.SetManufacturerData(65535, AppConstants.MagicBytes);
                    var emergencyFilters = new List<ScanFilter>();
                    emergencyFilters.Add(filterBuilder.Build());

                    var emergencyScanner = this.Controller.LeScanner;
                    if (emergencyScanner == null)
                    {
                        logger.Warning("Won't start scanning, il2cpp causes a crash here after logout is performed.");
                        break;
                    }

                    emergencyScanner.StartScan(emergencyFilters, emergencySettings, this.EmergencyScanCallback);
                    break;
            }
        }
        else if (stage == ScanStage.FilteredScan || stage == ScanStage.UnfilteredScan)
        {
            if (!this.Controller.LocalAdapter.StartLeScan(this.LegacyCallback))
                logger.Warning("LeScan startup failed");
        }
    }

    /// <summary>
    /// Clears the stage's stored power unless keepPower is set. When LeScanner is gone, the method
    /// logs and calls the matching failure handler with InternalError instead of stopping.
    /// </summary>
    void StopScan(ScanStage stage, bool keepPower = false)
    {
        switch (stage)
        {
            case ScanStage.ModernScan:
                if (!keepPower)
                    this.standardScanPower = default(PowerState.PowerStateKind);

                // Below API 21 there is no ModernScan to stop.
                if ((int)Build.VERSION.SdkInt < 21)
                    break;

                var scanner = this.Controller.LeScanner;
                if (scanner == null)
                {
                    logger.Warning("Couldn't stop standard bluetooth scan because there is no scanner anymore");
                    this.OnStandardScanFailed(this, ScanFailure.InternalError);
                    break;
                }

                scanner.StopScan(this.StandardScanCallback);
                break;

            case ScanStage.FilteredScan:
            case ScanStage.UnfilteredScan:
                if (!keepPower)
                    this.leScanPower = default(PowerState.PowerStateKind);

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    var le = this.Controller.LeScanner;
                    if (le == null)
                    {
                        logger.Warning("Couldn't stop le scan because there is no scanner anymore");
                        this.OnStandardScanFailed(this, ScanFailure.InternalError);
                        break;
                    }

                    le.StopScan(this.LeScanCallback);
                }
                else
                {
                    this.Controller.LocalAdapter.StopLeScan(this.LegacyCallback);
                }

                break;

            case ScanStage.EmergencyScan:
                if (!keepPower)
                    this.emergencyScanPower = default(PowerState.PowerStateKind);

                if ((int)Build.VERSION.SdkInt < 21)
                    break;

                var emergency = this.Controller.LeScanner;
                if (emergency == null)
                {
                    logger.Warning("Couldn't stop emergency scan because there is no scanner anymore");
                    this.OnEmergencyScanFailed(this, ScanFailure.InternalError);
                    break;
                }

                emergency.StopScan(this.EmergencyScanCallback);
                break;
        }
    }

    /// <summary>
    /// Under deviceLock, closes and drops every failed device along with its timer. TryRemove skips
    /// entries that an expiring timer removed in the meantime.
    /// </summary>
    protected override async Task ClearFailedScannedDevices()
    {
        using (await this.deviceLock.LockAsync())
        {
            foreach (var address in this.FailedDevices.Keys)
            {
                if (!this.FailedDevices.TryRemove(address, out var session))
                    continue;

                await session.Peripheral.CloseAsync(true, false);

                if (this.FailedTimers.TryRemove(address, out var timer))
                    timer.Dispose();
            }
        }
    }

    /// <summary>
    /// Timer callback on a thread pool thread, without deviceLock. It drops its own timer and the
    /// failed session and closes the peripheral, so the next sighting creates a fresh session.
    /// </summary>
    async void OnFailedDeviceExpired(object state)
    {
        if (this.FailedTimers.TryRemove((string)state, out var timer))
            timer.Dispose();

        if (this.FailedDevices.TryRemove((string)state, out var session))
            await session.Peripheral.CloseAsync(true, false);
    }

    /// <summary>
    /// Cache entry stored per device key. Failed entries carry only Failed and CreatedAt,
    /// successful ones also carry identity; LoadSettingsAsync expires entries by CreatedAt.
    /// </summary>
    private class DiscoveredDeviceCacheObject
    {
        public bool Failed;
        public SortedJsonObject HwId;
        public string Manufacturer;
        public string ModelNumber;
        public DateTime CreatedAt;
    }

    /// <summary>
    /// Forwards the platform scan callbacks as .NET events and ignores the callback type.
    /// </summary>
    private class ScanCallbackRelay : ScanCallback
    {
        public event EventHandler<ScanFailure> ScanFailed;

        public event EventHandler<ScanResult> ScanResultReceived;

        public override void OnScanFailed(ScanFailure errorCode)
        {
            this.ScanFailed?.Invoke(this, errorCode);
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            this.ScanResultReceived?.Invoke(this, result);
        }
    }

    /// <summary>
    /// Pre-API-21 scan callback that forwards each result as an event with the device, RSSI and raw
    /// scan record.
    /// </summary>
    private class LegacyScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
    {
        public event EventHandler<LegacyScanArgs> ScanResultReceived;

        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            this.ScanResultReceived?.Invoke(this, new LegacyScanArgs() { Device = device, Rssi = rssi, ScanRecord = scanRecord });
        }

        internal class LegacyScanArgs
        {
            public BluetoothDevice Device;
            public int Rssi;
            public byte[] ScanRecord;
        }
    }
}
