/*
 * Connects the program to a lighting bridge found by network discovery and keeps a registry of its
 * lights and sensors in step with what the bridge reports. Configuration first resolves the
 * configured bridge id to a discovered bridge. It then checks the stored token or obtains a new
 * one, rejects bridges below a minimum API version and starts the protocol. Scans then list lights
 * and sensors, update the concurrent dictionary of paired devices keyed by unique id, and drop
 * devices the bridge stops reporting. _instanceLock serializes lifecycle work and _registryLock
 * guards the cached bridge info. Bridge calls go through RunWithReauthAsync, which turns failures
 * into background token clearing or connection-lost handling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using LanriLio.Bridge.Protocols.Hue;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using LanriLio.Util;
using Square.OkHttp3;

/// <summary>
/// Pairing discovers devices on the bridge; unpairing is handled by UnpairDeviceAsync even though
/// SupportsUnpairing reports false.
/// </summary>
internal sealed class HueProtocol : ProtocolBase
{
    private static readonly Logger log = Logger.GetInstance(ResourceStrings.Lookup(30231), ResourceStrings.Lookup(7670));

    private const string DalvaDexName = "dalvadex";
    private const string BridgeName = "bridge";

    /// <summary>
    /// Bridge id from the configure command. While it is null, scans return at once and controller
    /// info carries no configured entry.
    /// </summary>
    private string _hwFullId;
    /// <summary>
    /// Token placed in every BridgeClient built by fetchBridgeInformationLockedAsync. A token
    /// replaced in ConfigureAsyncLocked is used by all later clients.
    /// </summary>
    private string _token;

    /// <summary>
    /// Held for the whole of configure, unconfigure, disconnect, device listing and connection-lost
    /// handling, so these never interleave. AsyncLock is not reentrant, so code holding it must not
    /// await anything that takes it again.
    /// </summary>
    private AsyncLock _instanceLock;    // NOTE: locking order constraint: always acquire _instanceLock *before* _registryLock
    private ConnectionManager _connectionManager;
    private NetworkHttpClient _hueClient;
    /// <summary>
    /// Guards _bridgeInfo and the discovery list. The methods named Locked,
    /// BuildControllerInfoAsync and RefreshControllersAsync expect the caller to hold it.
    /// </summary>
    private readonly AsyncLock _registryLock;
    /// <summary>
    /// Cached discovery result for the configured bridge. Null means it was never found or the
    /// connection was declared lost, and the next fetch rediscovers.
    /// </summary>
    private HueBridge _bridgeInfo;

    /// <summary>
    /// Parsed once when the type initializes. System.Version compares component by component, so
    /// 1.9 is lower than 1.10.
    /// </summary>
    private static readonly System.Version minSupportedBridgeVersion = new System.Version(ResourceStrings.Lookup(30211));
    public NetworkMonitor2 Notifier;

    /// <summary>
    /// Every bridge seen by the last discovery, replaced on each findBridgeAsync call. These are
    /// listed as controllers next to the configured bridge.
    /// </summary>
    private IEnumerable<HueBridge> _nupNPBridges;
    /// <summary>
    /// Keyed by the device UniqueId. It is written by the scan loop, unpairing and the sweep, and
    /// the sweep can run from background tasks started by RefreshControllersInBackground.
    /// </summary>
    private readonly ConcurrentDictionary<string, HueDevice> _pairedDevices;

    /// <summary>
    /// Sensor Type values accepted case-insensitively by IsSensorOrLightSupported; lights are never
    /// filtered by this list.
    /// </summary>
    private static List<string> _supportedSensorTypes = new List<string> { ResourceStrings.Lookup(30218), ResourceStrings.Lookup(30260), ResourceStrings.Lookup(30247), ResourceStrings.Lookup(30291), ResourceStrings.Lookup(30297) };

    /// <summary>
    /// Both locks and the device dictionary exist before any configure. The hardware-id setting
    /// starts null, the same value UnconfigureAsyncLocked restores.
    /// </summary>
    public HueProtocol(ProtocolHost host) : base(host)
    {
        this._instanceLock = new AsyncLock();
        this._registryLock = new AsyncLock();
        this._pairedDevices = new ConcurrentDictionary<string, HueDevice>();
        this.Notifier = NetworkMonitor2.NetworkMonitorFactory.Create();

        this.Settings[ResourceStrings.Lookup(10044)] = null;
    }

    public override bool SupportsPairing => true;
    public override bool SupportsUnpairing => false;

    public override string ProtocolId => LanriLio.Bridge.ProtocolIds.Hue;
    public override string Version => ResourceStrings.Lookup(19346);

    public override bool ShouldPeriodicallyScan => true;

    /// <summary>
    /// Asks the bridge to create a new username. A link-button-not-pressed error gets its own
    /// exception type. Other bridge errors carry the bridge's description, and any other failure is
    /// rewrapped with its message.
    /// </summary>
    private async Task<string> get_token_for_bridgeAsync(BridgeClient bridge)
    {
        try
        {
            string token = await bridge.CreateCustomUsernameAsync(ResourceStrings.Lookup(4976), ResourceStrings.Lookup(30279), CancellationToken.None);
            log.Info(ResourceStrings.Lookup(30286) + this._hwFullId);
            return token;
        }
        catch (HueException hex)
        {
            if (hex.Error.Type == HueErrorType.LinkButtonNotPressed)
                throw new LanriLioException(new RemoteLogSink(ResourceStrings.Lookup(30310) + this._hwFullId));
            throw new LanriLioException(new ConfigurationError(ResourceStrings.Lookup(30602) + this._hwFullId + ResourceStrings.Lookup(7716) + hex.Error.Description, false));
        }
        catch (Exception ex)
        {
            throw new LanriLioException(new ConfigurationError(ex.Message, false));
        }
    }

    /// <summary>
    /// Runs entirely under _instanceLock and ends by starting the protocol with the controller
    /// status it built. The bridge fetch inside takes _registryLock, which keeps the required lock
    /// order.
    /// </summary>
    protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
    {
        using (await this._instanceLock.LockAsync())
        {
            JObject parameters = cmd.protocolConfig;
            // Replaced on every configure, with ScanOnceAsync as its work delegate.
            // UpdateDeviceAsync and TearDownAsync always use the current instance.
            this._connectionManager = new ConnectionManager(new PeriodicTaskRunner.WorkDelegate(this.ScanOnceAsync), AppConstants.ReadTimeout);
            this._hwFullId = null;
            this._token = null;
            // A missing key yields null, which leaves the protocol configured without a bridge.
            // Discovery for a specific bridge, token handling and network search are then all
            // skipped.
            this._hwFullId = (string) parameters[ResourceStrings.Lookup(10044)];
            this._token = (string) parameters[ResourceStrings.Lookup(30675)];

            // The HTTP client survives reconfiguration; only HandleUnconfigureAsync disposes it
            // and clears the field.
            if (this._hueClient == null)
            {
                // With retry on connection failure disabled, a failed connect ends the call after
                // at most the five-second connect timeout instead of being retried by OkHttp.
                var httpClient = new OkHttpClient.Builder()
                    .WriteTimeout(5, Java.Util.Concurrent.TimeUnit.Seconds)
                    .ReadTimeout(5, Java.Util.Concurrent.TimeUnit.Seconds)
                    .ConnectTimeout(5, Java.Util.Concurrent.TimeUnit.Seconds)
                    .RetryOnConnectionFailure(false)
                    .Build();

                this._hueClient = new NetworkHttpClient(httpClient);
            }

            bool tokenUpdated = false;

            if (this._hwFullId != null)
            {
                // refresh=true forces a new discovery even when a bridge is cached. silent=true
                // suppresses the ProtocolEnabledEvent, because configure reports its own state
                // below.
                BridgeClient bridgeCand = await this.fetchBridgeInformationAsync(true, true);

                // Bridge not on the network: with no token there is nothing to go on, so
                // configuration fails. With a stored token it continues offline, and later scans
                // keep retrying discovery.
                if (bridgeCand == null)
                {
                    if (this._token == null)
                        throw new LanriLioException(new FileLogSink(ResourceStrings.Lookup(30677) + this._hwFullId));
                    log.Debug(ResourceStrings.Lookup(30668) + this._hwFullId + ResourceStrings.Lookup(30712));
                }
                else
                {
                    if (this._token != null)
                    {
                        // check whether token is still valid

                        try
                        {
                            // Connecting with the stored token is how its validity is checked;
                            // success leaves the token unchanged.
                            await bridgeCand.ConnectAs(this._token, CancellationToken.None);
                            log.Debug(ResourceStrings.Lookup(30695) + this._hwFullId);
                        }
                        catch (HueException hex)
                        {
                            // Only an unauthorized-user error leads to requesting a new token; any
                            // other bridge error fails configuration.
                            if (hex.Error.Type != HueErrorType.UnauthorizedUser)
                                throw new LanriLioException(new ConfigurationError(ResourceStrings.Lookup(30527) + hex.Error.Description, false));

                            // The stored token is first announced as no longer valid, and only
                            // then is a replacement requested from the bridge.
                            await this.ProcessMessageAsync(new TokenUpdateMessage(this, false, this._hwFullId, this._token));

                            // get new token
                            this._token = await this.get_token_for_bridgeAsync(bridgeCand);
                            tokenUpdated = true;

                            log.Debug(ResourceStrings.Lookup(30531) + this._hwFullId);
                        }
                        catch (Exception ex)
                        {
                            throw new LanriLioException(new ConfigurationError(ex.Message, false));
                        }
                    }
                    else
                    {
                        // get new token
                        this._token = await this.get_token_for_bridgeAsync(bridgeCand);
                        tokenUpdated = true;

                        log.Debug(ResourceStrings.Lookup(30585) + this._hwFullId);
                    }

                    // _bridgeInfo was set by the fetch above, but it is shared, so it is read
                    // under _registryLock, which is nested inside _instanceLock as required.
                    using (await this._registryLock.LockAsync())
                    {
                        if (this._bridgeInfo.ApiVersion < minSupportedBridgeVersion)
                        {
                            throw new LanriLioException(new SyslogSink(
                                string.Format(ResourceStrings.Lookup(26774), this._hwFullId, this._bridgeInfo.ApiVersion, minSupportedBridgeVersion)));
                        }
                    }
                }
            }

            // Recorded even when null, so the setting always mirrors the current configuration.
            this.Settings[ResourceStrings.Lookup(10044)] = this._hwFullId;

            // A new token is announced only after the version check passes; a version failure
            // throws first and the token is never reported.
            if (tokenUpdated)
                await this.ProcessMessageAsync(new TokenUpdateMessage(this, true, this._hwFullId, this._token));

            // With a bridge id, discovery has just run, so the refresh is skipped. Without one,
            // discovery runs to fill the list of bridges available for selection.
            ProtocolState state = new ProtocolState(this) { ControllerStatus = await this.get_controller_infoAsync(this._hwFullId != null, true) };

            if (this._hwFullId != null)
            {
                // Removing before adding keeps repeated configures from attaching the handler more
                // than once.
                this.Notifier.ServiceDiscovered -= this.OnNetworksChanged;
                this.Notifier.ServiceDiscovered += this.OnNetworksChanged;
                this.Notifier.StartSearch();
            }

            await this.StartAsync(state);

            return new ConfigureProtocolResponse(cmd) { info = state };
        }
    }

    /// <summary>
    /// Takes _instanceLock and tears down; used from background tasks that hold no lock.
    /// </summary>
    private async Task DisconnectAsync(ProtocolError error = null)
    {
        using (await this._instanceLock.LockAsync())
            await this.TearDownAsync(error);
    }

    /// <summary>
    /// Expects the caller to hold _instanceLock and does nothing when not started. Failures are
    /// logged, not thrown, so unconfigure still clears the id and token afterwards.
    /// </summary>
    private async Task TearDownAsync(ProtocolError error = null)
    {
        try
        {
            if (!this.IsStarted)
                return;

            await this.StopAsync(error);
            await this._connectionManager.DisposeAsync();
            this._connectionManager = null;

            // Clearing the cache under _registryLock keeps it from racing a fetch in progress.
            using (await this._registryLock.LockAsync())
                this._bridgeInfo = null;

            this._pairedDevices.Clear();
        }
        catch (Exception ex)
        {
            log.Error(ResourceStrings.Lookup(19207) + ex);
        }
    }

    /// <summary>
    /// After teardown, id and token are forgotten, so the next configure uses only what its command
    /// supplies.
    /// </summary>
    protected override async Task UnconfigureAsyncLocked()
    {
        using (await this._instanceLock.LockAsync())
        {
            await this.TearDownAsync(null);
            this.Settings[ResourceStrings.Lookup(10044)] = null;
            this._hwFullId = null;
            this._token = null;
        }
    }

    /// <summary>
    /// The HTTP client is disposed after base handling; the next configure builds a fresh one.
    /// </summary>
    protected override async Task HandleUnconfigureAsync()
    {
        await base.HandleUnconfigureAsync();
        if (this._hueClient != null)
        {
            this._hueClient.Dispose();
            this._hueClient = null;
        }
    }

    /// <summary>
    /// As an async void event handler it catches everything, because an exception escaping it would
    /// surface on the event's synchronization context. When the notifier cannot search,
    /// connection-lost handling runs in the background; discovery state is restarted either way.
    /// </summary>
    private async void OnNetworksChanged(object sender, NetworksChangedArgs e)
    {
        try
        {
            using (await this._instanceLock.LockAsync())
            {
                if (!this.IsStarted)
                    return;

                if (!this.Notifier.CanSearch())
                    this.RefreshControllersInBackground();

                TaskExtensions2.ObserveExceptions(this.SetDiscoveryStateAsync(true, false), true);
            }
        }
        catch (Exception ex)
        {
            log.Error(ResourceStrings.Lookup(1938) + ex);
        }
    }

    /// <summary>
    /// Every discovered bridge becomes an Inactive entry keyed by BridgeId. Dictionary.Add throws
    /// if two bridges report the same id.
    /// </summary>
    private Dictionary<string, ProtocolControllerInfo> status_on_pairing_update(IEnumerable<HueBridge> bridges)
    {
        var ret = new Dictionary<string, ProtocolControllerInfo>();
        foreach (HueBridge bridge in bridges)
        {
            ret.Add(bridge.BridgeId, new ProtocolControllerInfo()
            {
                HwId = bridge.BridgeId,
                Name = bridge.Name,
                Status = ActivityState.Inactive
            });
        }
        return ret;
    }

    /// <summary>
    /// When started, this refreshes discovery non-silently, so it can also emit a
    /// ProtocolEnabledEvent if the configured bridge is found.
    /// </summary>
    public override async Task<Dictionary<string, ProtocolControllerInfo>> GetControllerInfo()
    {
        using (await this._instanceLock.LockAsync())
        {
            if (!this.IsStarted)
                return await base.GetControllerInfo();

            return await this.get_controller_infoAsync(false, false);
        }
    }

    private async Task<Dictionary<string, ProtocolControllerInfo>> get_controller_infoAsync(bool skipRefresh, bool silent)
    {
        using (await this._registryLock.LockAsync())
            return await this.BuildControllerInfoAsync(skipRefresh, silent);
    }

    /// <summary>
    /// Caller holds _registryLock. The configured bridge is added as Configured with an empty name
    /// when discovery missed it; otherwise it is Active if a bridge is cached, else Inactive.
    /// Example: discovery finds A and B and the configured id is C, giving A and B Inactive and C
    /// Configured.
    /// </summary>
    private async Task<Dictionary<string, ProtocolControllerInfo>> BuildControllerInfoAsync(bool skipRefresh, bool silent)
    {
        if (!skipRefresh)
            await this.fetchBridgeInformationLockedAsync(true, silent);

        Dictionary<string, ProtocolControllerInfo> ret = this.status_on_pairing_update(this._nupNPBridges);

        if (this._hwFullId != null)
        {
            ProtocolControllerInfo item;
            if (!ret.TryGetValue(this._hwFullId, out item))
            {
                item = new ProtocolControllerInfo()
                {
                    HwId = this._hwFullId,
                    Name = "",
                    Status = ActivityState.Configured,
                };
                ret.Add(this._hwFullId, item);
            }
            else
            {
                item.Status = this._bridgeInfo != null ? ActivityState.Active : ActivityState.Inactive;
            }
        }

        return ret;
    }

    // ---------------------------------------------------------------------
    //! Return information about the devices/"lights" managed by this controller.

    public override async Task<IEnumerable<ProtocolControllerDevice>> GetControllerDevices(string controllerId)
    {
        // Serves only the configured bridge. Lights and sensors are listed concurrently, and
        // already-paired devices reuse their registered controller device with the paired name.
        using (await this._instanceLock.LockAsync())
        {
            if (!this.IsStarted)
                return await base.GetControllerDevices(controllerId);

            // A request for any other controller id fails with the same error as an unreachable
            // bridge.
            if (controllerId != this._hwFullId)
                throw new LanriLioException(new FileLogSink(ResourceStrings.Lookup(26796) + controllerId + ResourceStrings.Lookup(26840)));

            var hueBridgeConnectedBridge = await this.fetchBridgeInformationAsync(false, false);
            if (hueBridgeConnectedBridge == null)
                throw new LanriLioException(new FileLogSink(ResourceStrings.Lookup(26796) + controllerId + ResourceStrings.Lookup(26840)));

            // RunWithReauthAsync returns the null fallback on any failure, which is why both
            // results are null-checked below.
            Task<IEnumerable<Light>> lightsTask = this.RunWithReauthAsync<IEnumerable<Light>>(hueBridgeConnectedBridge.ListLights, null, CancellationToken.None);
            Task<IEnumerable<Sensor>> sensorsTask = this.RunWithReauthAsync<IEnumerable<Sensor>>(hueBridgeConnectedBridge.ListSensors, null, CancellationToken.None);
            await Task.WhenAll(lightsTask, sensorsTask);

            if (lightsTask.Result == null || sensorsTask.Result == null)
            {
                throw new LanriLioException(new FileLogSink(ResourceStrings.Lookup(26796) + controllerId + ResourceStrings.Lookup(26840)));
            }

            // Devices without a model id or unique id are dropped, and sensors must have a
            // supported Type.
            var devices = from dev in lightsTask.Result.Cast<GenericDevice>().Concat(sensorsTask.Result)
                    where !string.IsNullOrEmpty(dev.ModelId) && 
                          !string.IsNullOrEmpty(dev.UniqueId) && 
                          this.IsSensorOrLightSupported(dev)
                    select dev;

            var ret = new List<ProtocolControllerDevice>();

            foreach (var dev in devices)
            {
                ProtocolControllerDevice dev1;

                HueDevice pdev = null;
                if (this._pairedDevices.TryGetValue(dev.UniqueId, out pdev))
                {
                    dev1 = pdev.ControllerDevice;
                    dev1.Name = pdev.Name;
                }
                else
                {
                    dev1 = new ProtocolControllerDevice(
                        HueDevice.BuildDeviceJson(this, dev),
                        dev.Name,
                        dev.UniqueId,
                        null
                    );
                }
                ret.Add(dev1);
            }

            return ret;
        }
    }

    /// <summary>
    /// repeat=true keeps scanning once a second until the token is cancelled; pairingMode is off,
    /// so devices no longer reported are removed.
    /// </summary>
    protected override async Task RunScanAsync(PowerState.PowerStateKind power, CancellationToken token, Func<bool> periodicScansWereCancelled)
    {
        await this.RunPeriodicBridgeScansAsync(token, true, false);
    }

    /// <summary>
    /// Optionally takes an array of ids, then loops until cancelled. Each round calls
    /// SetGroupLights, scans in pairing mode once a second while both authorization checks report
    /// true, then scans once more.
    /// </summary>
    protected override async Task RunPairingAsync(JObject parameters, CancellationToken token)
    {
        string[] bridgeIDs = null;
        if (parameters != null && parameters[ResourceStrings.Lookup(26827)] != null)
        {
            try
            {
                // A value that is not a JSON array fails the cast and becomes the error below.
                bridgeIDs = ((JArray) parameters[ResourceStrings.Lookup(26827)]).ToObject<string[]>();
            }
            catch
            {
                throw new LanriLioException(new NetworkError(ResourceStrings.Lookup(26867), false));
            }
        }

        BridgeClient bridge = await this.fetchBridgeInformationAsync(false, false);
        if (bridge == null)
            throw new LanriLioException(new FileLogSink(ResourceStrings.Lookup(26645)));

        // Bridge calls inside RunWithReauthAsync swallow cancellation, so the token is checked
        // explicitly between steps.
        token.ThrowIfCancellationRequested();

        while (true)
        {
            token.ThrowIfCancellationRequested();

            await this.RunWithReauthAsync(bridge.SetGroupLights, bridgeIDs, token);

            token.ThrowIfCancellationRequested();

            bool searching;
            do
            {
                await this.RunPeriodicBridgeScansAsync(token, false, true);
                await Task.Delay(1000, token);

                Task<bool> lightsSearch = this.RunWithReauthAsync<bool>(bridge.IsAuthorizedForLights, false, token);
                Task<bool> sensorsSearch = this.RunWithReauthAsync<bool>(bridge.IsAuthorizedForSensors, false, token);
                await Task.WhenAll(lightsSearch, sensorsSearch);

                // Both checks fall back to false on error, so a bridge failure ends the inner loop
                // rather than spinning.
                searching = lightsSearch.Result && sensorsSearch.Result;
            } while (searching);

            token.ThrowIfCancellationRequested();

            await this.RunPeriodicBridgeScansAsync(token, false, true);
        }
    }

    // ---------------------------------------------------------------------
    //! Handle command to unpair an already paired device

    public override async Task UnpairDeviceAsync(SortedJsonObject hwId)
    {
        // The null-conditional accesses turn a missing section into null, which then fails the
        // check below.
        string protocolId = (string) hwId[ResourceStrings.Lookup(7080)]?[ResourceStrings.Lookup(11852)];
        string kind = (string) hwId[ResourceStrings.Lookup(7080)]?[ResourceStrings.Lookup(28951)];
        string uniqueId = (string) hwId[ResourceStrings.Lookup(7104)]?[ResourceStrings.Lookup(28977)];

        if (protocolId != this.ProtocolId || uniqueId == null || kind == null)
            throw new ArgumentException(ResourceStrings.Lookup(26672) + this.ProtocolId);

        // An unreachable bridge makes unpairing a silent no-op.
        BridgeClient bridge = await this.fetchBridgeInformationAsync(false, false);
        if (bridge == null)
            return;

        IEnumerable<GenericDevice> devices;
        // Only this one kind value selects lights; any other non-null kind is treated as a sensor.
        if (kind == ResourceStrings.Lookup(28935))
            devices = await this.RunWithReauthAsync<IEnumerable<Light>>(bridge.ListLights, null, CancellationToken.None);
        else
            devices = await this.RunWithReauthAsync<IEnumerable<Sensor>>(bridge.ListSensors, null, CancellationToken.None);

        if (devices == null)
            return;

        foreach (GenericDevice dev in devices)
        {
            if (dev.UniqueId != uniqueId)
                continue;

            // RunWithReauthAsync swallows errors, so the local entry is removed below whether or
            // not the bridge deleted the device.
            await this.RunWithReauthAsync(async (state, cancel) =>
            {
                if (kind == ResourceStrings.Lookup(28935))
                    await bridge.DeleteLight(dev.Id, cancel);
                else
                    await bridge.DeleteSensor(dev.Id, cancel);
            }, null, CancellationToken.None);

            HueDevice pdev;
            if (this._pairedDevices.TryRemove(dev.UniqueId, out pdev))
                await this.UpdateDevicePairingAsync(pdev, true);

            // Only the first device with the matching unique id is handled.
            break;
        }
    }

    /// <summary>
    /// Waits for the configured bridge, then reconciles paired devices with the bridge's lists.
    /// Each device the bridge reports is created if needed, has its activation updated from
    /// reachability and gets Medium range. Devices not reported are marked Unreachable and removed
    /// unless in pairing mode.
    /// </summary>
    private async Task RunPeriodicBridgeScansAsync(CancellationToken cancelToken, bool repeat = true, bool pairingMode = false)
    {
        if (this._hwFullId == null)
            return;

        BridgeClient hueBridge = null;
        // Backoff doubles while below ConnectWaitTimeout. With a 5 s interval and a 60 s timeout
        // the delays run 5, 10, 20, 40, 80, then stay at 80.
        TimeSpan retryDelay = AppConstants.RetryInterval;

        while (hueBridge == null)
        {
            cancelToken.ThrowIfCancellationRequested();

            hueBridge = await this.fetchBridgeInformationAsync(false, false);
            if (hueBridge == null)
            {
                await Task.Delay(retryDelay, cancelToken);
                if (retryDelay < AppConstants.ConnectWaitTimeout)
                    retryDelay = TimeSpan.FromTicks(retryDelay.Ticks * 2);
            }
        }

        while (true)
        {
            cancelToken.ThrowIfCancellationRequested();

            Task<IEnumerable<Light>> dev1Taks;
            Task<IEnumerable<Sensor>> dev2Taks;
            // Pairing mode uses the Get calls and ordinary scans the List calls.
            if (pairingMode)
            {
                dev1Taks = this.RunWithReauthAsync<IEnumerable<Light>>(hueBridge.GetLights, null, cancelToken);
                dev2Taks = this.RunWithReauthAsync<IEnumerable<Sensor>>(hueBridge.GetSensors, null, cancelToken);
            }
            else
            {
                dev1Taks = this.RunWithReauthAsync<IEnumerable<Light>>(hueBridge.ListLights, null, cancelToken);
                dev2Taks = this.RunWithReauthAsync<IEnumerable<Sensor>>(hueBridge.ListSensors, null, cancelToken);
            }

            await Task.WhenAll(dev1Taks, dev2Taks);

            // A failed listing ends this scan without touching paired devices, so a single bridge
            // error does not mark everything unreachable here.
            if (dev1Taks.Result == null || dev2Taks.Result == null)
                return;
            var devicesFromBridge = dev1Taks.Result.Cast<GenericDevice>().Concat(dev2Taks.Result);

            cancelToken.ThrowIfCancellationRequested();

            // 1. update paired devices & generat the current gone ("unreachable") paired devices (left over in source collection after all were updated)

            var goneDevices = this._pairedDevices.Values.ToList();

            foreach (GenericDevice hueDevice in devicesFromBridge)
            {
                cancelToken.ThrowIfCancellationRequested();

                if (string.IsNullOrEmpty(hueDevice.ModelId) || string.IsNullOrEmpty(hueDevice.UniqueId) || !this.IsSensorOrLightSupported(hueDevice))
                    continue;

                bool newlyPaired = false;
                HueDevice pairedDev = this._pairedDevices.GetOrAdd(hueDevice.UniqueId,
                    hwId =>
                    {
                        newlyPaired = true;
                        return HueDevice.DeviceFactory.Create(this, hueBridge, hueDevice);
                    });

                // A device whose bridge-local Id changed while online is marked unreachable before
                // the new Id is stored.
                if (pairedDev.IsEnabled && pairedDev.Online && pairedDev.Device.Id != hueDevice.Id)
                    await pairedDev.SetReachableAsync(false, null);

                pairedDev.Device = hueDevice;

                // Only an explicit false reachability counts as offline.
                var onlineStatus = pairedDev.Device is Light
                    ? (pairedDev.Device as Light).State.Reachable
                    : (pairedDev.Device as Sensor).Config.Reachable;

                // An enabled device that is reachable but not online is activated with its
                // bridge-local Id.
                if (onlineStatus != false && pairedDev.IsEnabled && !pairedDev.Online)
                {
                    await pairedDev.ActivateAsync(new JObject { { ResourceStrings.Lookup(21902), hueDevice.Id } });
                }
                else if (onlineStatus == false && pairedDev.IsEnabled && pairedDev.Online)
                {
                    await pairedDev.SetReachableAsync(false, null);
                }

                if (newlyPaired)
                    await this.ForgetDeviceAsync(pairedDev);

                // With connect=false this unregisters the device from the connection manager.
                await this.UpdateDeviceAsync(pairedDev, false);

                await this.DeviceKey.SetRangeAsync(pairedDev, pairedDev.Device.UniqueId, RegistryDevice.Range.Medium, null);

                goneDevices.Remove(pairedDev);
            }

            // 2. push left over (gone) paired devices to registry as unreachable and remove them

            if (!pairingMode)
            {
                foreach (HueDevice pendingNonOnlinePairedDevice in goneDevices)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    if (pendingNonOnlinePairedDevice.IsEnabled && pendingNonOnlinePairedDevice.Online)
                        await pendingNonOnlinePairedDevice.SetReachableAsync(false, null);

                    await this.DeviceKey.SetRangeAsync(pendingNonOnlinePairedDevice, pendingNonOnlinePairedDevice.Device.UniqueId,
                        RegistryDevice.Range.Unreachable, null);

                    HueDevice da;
                    // Removal only proceeds if the entry is still present, so a concurrent sweep
                    // or unpair does not cause a second pairing update.
                    if (this._pairedDevices.TryRemove(pendingNonOnlinePairedDevice.Device.UniqueId, out da))
                        await this.UpdateDevicePairingAsync(pendingNonOnlinePairedDevice, false);
                }
            }

            // Pairing scans and ScanOnceAsync make a single pass.
            if (!repeat)
                return;

            await Task.Delay(1000, cancelToken);
        }
    }

    /// <summary>
    /// Only the one action name becomes a HueCommandAction; a null or any other action stays
    /// generic.
    /// </summary>
    public override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act)
    {
        string action = act.Action;
        if (action != null && action == ResourceStrings.Lookup(30443))
            return new HueCommandAction(req, act);

        return new TargetedActionCommand(req, act);
    }

    public override async Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action)
    {
        if (action is HueCommandAction)
            return await this.HueLightActionAsync(action as HueCommandAction);
        return this.ExecuteAction(action);
    }

    /// <summary>
    /// Sends the action as a raw HTTP request to the bridge's address with the shared client.
    /// Cancellation, HTTP failures and anything else each map to their own error. A missing bridge
    /// also starts connection-lost handling in the background.
    /// </summary>
    private async Task<InvokeProtocolActionResponse> HueLightActionAsync(HueCommandAction action)
    {
        var result = action.CreateRequest();

        BridgeClient bridge = await this.fetchBridgeInformationAsync(false, false);
        if (bridge == null)
        {
            result.Error = new ProtocolError(ResourceStrings.Lookup(26671), true);
            this.RefreshControllersInBackground();
            return result;
        }

        HttpRequest request = action.ToRequest(bridge.IpAddressAsUri);

        try
        {
            HttpResponse response = await this._hueClient.SendRequestAsync(request);
            result.Data = action.ToJson(response);
        }
        catch (TaskCanceledException)
        {
            result.Error = new ProtocolError(ResourceStrings.Lookup(26699), true);
        }
        catch (HttpRequestException)
        {
            result.Error = new ProtocolError(ResourceStrings.Lookup(26722), true);
        }
        catch (Exception)
        {
            result.Error = new ProtocolError(ResourceStrings.Lookup(22054), true);
        }

        return result;
    }

    /// <summary>
    /// Declared with new, so calls through a base-class reference reach the base method, not this
    /// one. connect=true registers with the connection manager with zero delay; false unregisters.
    /// </summary>
    public new async Task UpdateDeviceAsync(DeviceBase device, bool connect)
    {
        LightDevice light = device as LightDevice;
        if (connect)
        {
            log.Info(ResourceStrings.Lookup(32167), new object[] { light });
            await this._connectionManager.RegisterAsync(device, TimeSpan.Zero, true);
        }
        else
        {
            log.Info(ResourceStrings.Lookup(32204), new object[] { light });
            await this._connectionManager.UnregisterAsync(device);
        }
    }

    /// <summary>
    /// Work delegate for the connection manager: one non-repeating, non-pairing scan.
    /// </summary>
    private async Task ScanOnceAsync(object state, CancellationToken token)
    {
        if (!token.IsCancellationRequested)
            await this.RunPeriodicBridgeScansAsync(token, false, false);
    }

    /// <summary>
    /// Clears the hardware-id setting, not the token field. The disconnect runs as a separate task
    /// because it takes _instanceLock, which callers such as GetControllerDevices may already hold.
    /// </summary>
    private async Task ClearTokenAsync()
    {
        this.Settings[ResourceStrings.Lookup(10044)] = null;
        await this.ProcessMessageAsync(new TokenUpdateMessage(this, false, this._hwFullId, this._token));
        TaskExtensions2.ObserveExceptions(Task.Run(new Func<Task>(this.DisconnectUnauthorizedAsync)), true);
    }

    private async Task<BridgeClient> fetchBridgeInformationAsync(bool refresh = false, bool silent = false)
    {
        using (await this._registryLock.LockAsync())
            return await this.fetchBridgeInformationLockedAsync(refresh, silent);
    }

    /// <summary>
    /// Rediscovers when nothing is cached or a refresh is requested. If a previously known bridge
    /// vanished, connection-lost refresh runs and null is returned. Otherwise a BridgeClient is
    /// built with the current token.
    /// </summary>
    private async Task<BridgeClient> fetchBridgeInformationLockedAsync(bool refresh = false, bool silent = false)
    {
        if (this._bridgeInfo == null | refresh)
        {
            HueBridge previous = this._bridgeInfo;
            this._bridgeInfo = await this.findBridgeAsync(this._hwFullId);

            if (this._bridgeInfo == null)
            {
                if (previous != null)
                    await this.RefreshControllersAsync();
                return null;
            }

            await this.ProcessMessageAsync(new BridgeFoundMessage(this, this._bridgeInfo));

            if (!silent)
            {
                // Building the status here runs one more silent discovery; with silent=true that
                // nested fetch does not come back here.
                ProtocolState state = new ProtocolState(this) { ControllerStatus = await this.BuildControllerInfoAsync(false, true) };
                log.Info(ResourceStrings.Lookup(27025));
                await this.ProcessMessageAsync(new ProtocolEnabledEvent(ResourceStrings.Lookup(4686), this.ProtocolId, state));
            }
        }

        return new BridgeClient(this._hueClient, this._bridgeInfo.IPAddress, this._token);
    }

    /// <summary>
    /// Every call runs a full network discovery and replaces the stored bridge list, even when the
    /// match is found.
    /// </summary>
    private async Task<HueBridge> findBridgeAsync(string bridgeId)
    {
        var discovery = new BridgeDiscovery(this._hueClient);
        IEnumerable<HueBridge> bridges = await discovery.DiscoverAsync();
        this._nupNPBridges = bridges;

        foreach (HueBridge bridge in bridges)
        {
            if (bridge.BridgeId == bridgeId)
                return bridge;
        }

        return null;
    }

    /// <summary>
    /// Marks every paired device Unreachable, takes online ones offline and removes them, with the
    /// tasks running concurrently. ConcurrentDictionary.Values returns a copy, so removing entries
    /// inside the loop does not disturb the iteration.
    /// </summary>
    private Task PeriodicScanSweepingAsync()
    {
        List<Task> tasks = new List<Task>();

        foreach (HueDevice dev in this._pairedDevices.Values)
        {
            tasks.Add(this.DeviceKey.SetRangeAsync(dev, dev.Device.UniqueId, RegistryDevice.Range.Unreachable, null));

            if (dev.Online)
                tasks.Add(dev.SetReachableAsync(false, null));

            HueDevice removed;
            if (this._pairedDevices.TryRemove(dev.Device.UniqueId, out removed))
                tasks.Add(this.UpdateDevicePairingAsync(dev, false));
        }

        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// Never rethrows: an unauthorized-user error clears the token, any other bridge error is
    /// dropped, and any other exception, cancellation included, starts connection-lost handling in
    /// the background.
    /// </summary>
    private async Task RunWithReauthAsync(Func<object, CancellationToken, Task> operation, object state, CancellationToken token)
    {
        try
        {
            await operation(state, token);
        }
        catch (HueException hex)
        {
            if (hex.Error.Type == HueErrorType.UnauthorizedUser)
                await this.ClearTokenAsync();
        }
        catch (Exception)
        {
            this.RefreshControllersInBackground();
        }
    }

    /// <summary>
    /// Same error handling as the overload above, but returns the fallback on failure. Example:
    /// ListLights with a null fallback yields null, which callers treat as an unreachable bridge.
    /// </summary>
    private async Task<T> RunWithReauthAsync<T>(Func<CancellationToken, Task<T>> operation, T fallback, CancellationToken token)
    {
        try
        {
            return await operation(token);
        }
        catch (HueException hex)
        {
            if (hex.Error.Type == HueErrorType.UnauthorizedUser)
                await this.ClearTokenAsync();
        }
        catch (Exception)
        {
            this.RefreshControllersInBackground();
        }

        return fallback;
    }

    /// <summary>
    /// Runs on the thread pool because HandleConnectionLostAsync takes _instanceLock, which the
    /// caller may already hold.
    /// </summary>
    private void RefreshControllersInBackground()
    {
        TaskExtensions2.ObserveExceptions(Task.Run(new Func<Task>(this.HandleConnectionLostAsync)), true);
    }

    /// <summary>
    /// Caller holds _registryLock. Discovery runs again silently; if the bridge is found, nothing
    /// more happens. Otherwise the updated controller status is published and every paired device
    /// is swept.
    /// </summary>
    private async Task RefreshControllersAsync()
    {
        ProtocolState state = new ProtocolState(this) { ControllerStatus = await this.BuildControllerInfoAsync(false, true) };

        if (this._bridgeInfo != null)
            return;

        log.Info(ResourceStrings.Lookup(27050));
        await this.ProcessMessageAsync(new ProtocolEnabledEvent(ResourceStrings.Lookup(4686), this.ProtocolId, state));
        await this.PeriodicScanSweepingAsync();
    }

    private bool IsSensorOrLightSupported(GenericDevice dev)
    {
        if (!(dev is Sensor))
            return true;

        return _supportedSensorTypes.Any(x => x.Equals(dev.Type, StringComparison.InvariantCultureIgnoreCase));
    }

    private async Task DisconnectUnauthorizedAsync()
    {
        await this.DisconnectAsync(new ConsoleLogSink(ResourceStrings.Lookup(27109)));
    }

    /// <summary>
    /// Takes both locks in the required order and acts only if a bridge was cached. Clearing the
    /// cache keeps the discovery inside RefreshControllersAsync from seeing a previous bridge and
    /// calling back into it.
    /// </summary>
    private async Task HandleConnectionLostAsync()
    {
        using (await this._instanceLock.LockAsync())
        {
            if (!this.IsStarted)
                return;

            using (await this._registryLock.LockAsync())
            {
                if (this._bridgeInfo != null)
                {
                    this._bridgeInfo = null;
                    await this.RefreshControllersAsync();
                }
            }
        }
    }
}
