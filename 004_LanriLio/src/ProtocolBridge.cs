/*
 * Connects a set of ProtocolBase instances, keyed by ProtocolId, to the host's message router and
 * to the peer manager held in Status. Incoming commands arrive as Request2 and are cast to a
 * concrete command type. The target protocol is looked up and called, and the outcome is returned
 * as a response that carries an Error instead of throwing in most cases. Outgoing messages go
 * either directly through PostMessageAsync or through messageQueue, which calls back into
 * PostMessageAsync. Status must be assigned before InitializeAsync. Config must be applied before
 * range or alert reports arrive. GetRecordAsync and ApplyResultAsync share pendingResponses to
 * pair requests with their replies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Util;
using Nito.AsyncEx;

/// <summary>
/// Plays two roles: as IProtocolController it serves commands from the router, and as
/// IDeviceRegistryClient its protocols call back into it to report devices, ranges and alerts.
/// </summary>
internal sealed class ProtocolBridge : IProtocolController, IDeviceRegistryClient
{
    private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Get(24560), ResourceStrings.Get(7670));

    /// <summary>
    /// Outbound queue whose handler is PostMessageAsync; it only delivers after InitializeAsync has
    /// started it.
    /// </summary>
    private MessageQueueService messageQueue;
    private readonly ProtocolHost host;
    /// <summary>
    /// Waiters created by GetRecordAsync, keyed by RequestId; each entry is completed either by
    /// ApplyResultAsync or by that request's timeout.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<Response2>> pendingResponses;

    /// <summary>
    /// Filled only by ReleaseDevice and read concurrently by every request handler, hence the
    /// concurrent dictionary.
    /// </summary>
    private ConcurrentDictionary<string, ProtocolBase> protocols = new ConcurrentDictionary<string, ProtocolBase>();
    /// <summary>
    /// Guards lastReports, which is a plain Dictionary, and serialises the rate-limit check with
    /// the alert send.
    /// </summary>
    private readonly AsyncLock reportLock = new AsyncLock();
    /// <summary>
    /// Maps a report key built in LogEventAsync to the timestamp of the last emergency alert sent
    /// for it.
    /// </summary>
    private Dictionary<string, DateTimeOffset> lastReports = new Dictionary<string, DateTimeOffset>();
    /// <summary>
    /// Serialises InitializeAsync, ShutdownAsync, ResumeAsync and PauseAsync so start and stop
    /// never interleave.
    /// </summary>
    private readonly AsyncLock stateLock = new AsyncLock();
    private readonly AsyncLock configLock = new AsyncLock();

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Dereferenced without a null check by InitializeAsync and by most request handlers, so it
    /// must be set first.
    /// </summary>
    public IPeerManager Status { get; set; }

    public event EventHandler DevicesChanged;

    /// <summary>
    /// Null until ApplyConfigAsync runs; LogEventAsync and SetRangeAsync read it without a null
    /// check.
    /// </summary>
    public Config Config { get; private set; }

    public ProtocolBridge(ProtocolHost host)
    {
        this.host = host;
        messageQueue = new MessageQueueService(new MessageHandler2(PostMessageAsync), 10, ResourceStrings.Get(24560));
        pendingResponses = new ConcurrentDictionary<string, TaskCompletionSource<Response2>>();
    }

    /// <summary>
    /// Does nothing if already running, so repeated calls are harmless.
    /// </summary>
    public async Task InitializeAsync()
    {
        using (await stateLock.LockAsync())
        {
            if (IsRunning)
                return;
            Log.Info(ResourceStrings.Get(4436));
            // Detaching before attaching keeps the handler attached once when the bridge is
            // started again after a shutdown.
            Status.StateChanged -= OnStateChanged;
            Status.StateChanged += OnStateChanged;
            // IsRunning is set only after the queue starts, so if StartAsync throws the bridge
            // stays stopped and a later call retries.
            await messageQueue.StartAsync();
            IsRunning = true;
            Log.Info(ResourceStrings.Get(4445));
        }
    }

    public async Task ShutdownAsync()
    {
        using (await stateLock.LockAsync())
        {
            if (!IsRunning)
                return;
            Log.Info(ResourceStrings.Get(4454));
            Status.StateChanged -= OnStateChanged;
            // Must run before IsRunning becomes false, because ClearSeenAsync returns early when
            // the bridge is not running.
            await ClearSeenAsync();
            await messageQueue.StopAsync();
            // Clearing does not complete the waiters; callers still blocked in GetRecordAsync get
            // their timeout reply from the token registration.
            pendingResponses.Clear();
            IsRunning = false;
            Log.Info(ResourceStrings.Get(4460));
        }
    }

    public async Task ResumeAsync()
    {
        using (await stateLock.LockAsync())
        {
            if (!IsRunning)
                return;
        }
    }

    /// <summary>
    /// Takes no state lock of its own; PauseAsync and ShutdownAsync call it while holding
    /// stateLock. All protocols are unconfigured in parallel with a null command. If any of them
    /// fails, WhenAll throws and lastReports is left uncleared.
    /// </summary>
    public async Task ClearSeenAsync()
    {
        if (!IsRunning)
            return;
        var tasks = new List<Task>();
        foreach (var protocolPair in protocols)
        {
            var protocol = protocolPair.Value;
            tasks.Add(protocol.UnconfigureAsync(null));
        }

        await Task.WhenAll(tasks);

        using (await reportLock.LockAsync())
        {
            lastReports.Clear();
        }
    }

    /// <summary>
    /// Unconfigures protocols and forgets rate-limit history but leaves IsRunning and the message
    /// queue untouched.
    /// </summary>
    public async Task PauseAsync()
    {
        using (await stateLock.LockAsync())
        {
            await ClearSeenAsync();
        }
    }

    /// <summary>
    /// Config is replaced before the protocols are updated, so LogEventAsync and SetRangeAsync see
    /// the new values even if a protocol's ApplyConfig fails. Protocols registered afterwards do
    /// not receive this config from here.
    /// </summary>
    public async Task ApplyConfigAsync(Config config)
    {
        using (await configLock.LockAsync())
        {
            Config = config;

            var tasks = new List<Task>();
            foreach (var protocolPair in protocols)
            {
                tasks.Add(protocolPair.Value.ApplyConfig(config));
            }

            await Task.WhenAll(tasks);
        }
    }

    /// <summary>
    /// Registers a protocol under its ProtocolId; TryAdd keeps the first one registered and
    /// silently ignores later ones with the same id.
    /// </summary>
    public void ReleaseDevice(ProtocolBase protocol)
    {
        protocols.TryAdd(protocol.ProtocolId, protocol);
    }

    /// <summary>
    /// A null filter means every protocol. Unknown ids are skipped silently, and an empty list
    /// completes at once. Example: filter ["a","x"] with only "a" registered runs func once.
    /// </summary>
    private Task ApplyProtocols(List<string> protocolFilter, Func<ProtocolBase, Task> func)
    {
        var tasks = new List<Task>();
        if (protocolFilter == null)
        {
            foreach (var protocolPair in protocols)
            {
                var protocol = protocolPair.Value;
                tasks.Add(func(protocol));
            }
        }
        else
            foreach (var protocolId in protocolFilter)
            {
                if (protocols.TryGetValue(protocolId, out var protocol))
                {
                    tasks.Add(func(protocol));
                }
            }

        return Task.WhenAll(tasks);
    }

    public Task StartProtocols(List<string> protocolFilter, bool fast)
    {
        return ApplyProtocols(protocolFilter, protocol => protocol.SetDiscoveryStateAsync(false, fast));
    }

    public Task ScanAsync(List<string> protocolFilter)
    {
        return ApplyProtocols(protocolFilter, protocol => protocol.StartDiscoveryAsync());
    }

    /// <summary>
    /// Stops discovery on every registered protocol; there is no filter here.
    /// </summary>
    public async Task CancelAsync()
    {
        var tasks = new List<Task>();
        foreach (var protocolPair in protocols)
        {
            var protocol = protocolPair.Value;
            tasks.Add(protocol.StopDiscoveryAsync(false));
        }

        await Task.WhenAll(tasks);
    }

    /// <summary>
    /// Re-raises the peer manager's state changes as DevicesChanged, with this bridge as sender.
    /// </summary>
    private void OnStateChanged(object sender, EventArgs args)
    {
        DevicesChanged?.Invoke(this, args);
    }

    public IDictionary<string, SortedJsonObject> GetDeviceMap(string id)
    {
        return Status.GetDevices(id);
    }

    public Task<IEnumerable<ProtocolControllerDevice>> FindDevicesAsync(string protocolId, string filter)
    {
        // The indexer throws KeyNotFoundException for an unregistered protocol id.
        return protocols[protocolId].GetControllerDevices(filter);
    }

    /// <summary>
    /// Builds a ProtocolState for every registered protocol. Controller info is fetched only for
    /// started protocols, and they are queried one after another. A failed query is logged and the
    /// entry is still added, just without ControllerStatus.
    /// </summary>
    public async Task<Response2> RequestWriteAsync(Request2 request)
    {
        var command = (GetProtocolInfoCommand)request;
        var reply = new GetProtocolInfoResponse(command);
        var infos = new Dictionary<string, ProtocolState>();
        foreach (var p in protocols.Values)
        {
            var info = new ProtocolState(p);
            if (p.IsStarted)
            {
                try
                {
                    info.ControllerStatus = await p.GetControllerInfo();
                }
                catch (Exception e)
                {
                    Log.Warning(string.Concat(new object[] { ResourceStrings.Get(24398), p.ProtocolId, ResourceStrings.Get(7716), e }));
                }
            }

            infos.Add(p.ProtocolId, info);
        }

        reply.protocolInfo = new ProtocolStateMap(infos);
        return reply;
    }

    public async Task<Response2> RequestExecAsync(Request2 request)
    {
        var m = (ConfigureProtocolCommand)request;
        // An unknown id, or a null registered value, is answered with a NetworkError reply rather
        // than an exception.
        if (!protocols.TryGetValue(m.protocolId, out var protocol) || protocol == null)
        {
            var notFound = new ConfigureProtocolResponse(m);
            notFound.Error = new NetworkError(ResourceStrings.Get(24429) + m.protocolId + ResourceStrings.Get(20608), false);
            return notFound;
        }

        ConfigureProtocolResponse reply;
        try
        {
            reply = await protocol.ConfigureAsync(m);
        }
        catch (Exception e)
        {
            reply = new ConfigureProtocolResponse(m);
            // A LanriLioException carries its own error, which is passed through unchanged. Any
            // other exception is wrapped as a ConfigurationError that includes the message.
            if (e is LanriLioException lanriLioException)
            {
                Log.Error(ResourceStrings.Get(20621) + protocol.ProtocolId + ResourceStrings.Get(20654) + e.Message);
                reply.Error = lanriLioException.Error;
            }
            else
            {
                Log.Error(ResourceStrings.Get(20694) + protocol.ProtocolId + ResourceStrings.Get(20654) + e.Message);
                reply.Error = new ConfigurationError(ResourceStrings.Get(20694) + protocol.ProtocolId + ResourceStrings.Get(20654) + e.Message, false);
            }
        }

        return reply;
    }

    /// <summary>
    /// The indexer runs before the try block, so an unknown protocol id throws to the caller. Only
    /// failures from UnconfigureAsync become a ConfigurationError reply.
    /// </summary>
    public async Task<Response2> RequestSubscribeAsync(Request2 request)
    {
        var m = (UnconfigureProtocolCommand)request;
        var reply = new UnconfigureProtocolResponse(m);
        var protocol = protocols[m.protocolId];
        try
        {
            await protocol.UnconfigureAsync(m);
        }
        catch (Exception e)
        {
            reply.Error = new ConfigurationError(ResourceStrings.Get(20728) + protocol.ProtocolId + ResourceStrings.Get(20505) + e.Message, false);
        }

        return reply;
    }

    /// <summary>
    /// Thin wrapper; the cast holds because the shared helper builds its response type from the
    /// command type.
    /// </summary>
    public async Task<Response2> RequestUnpairAsync(Request2 request)
    {
        var m = (StartPairingCommand)request;
        return (StartPairingResponse)await StartPairingOrUnpairing(m);
    }

    /// <summary>
    /// Thin wrapper over StopPairingOrUnpairing; the stop helper likewise picks the response type
    /// from the command.
    /// </summary>
    public async Task<Response2> RequestResetAsync(Request2 request)
    {
        var m = (StopPairingCommand)request;
        return (StopPairingResponse)await StopPairingOrUnpairing(m);
    }

    public async Task<Response2> RequestUpdateAsync(Request2 request)
    {
        var m = (StartUnpairingCommand)request;
        return (StartUnpairingResponse)await StartPairingOrUnpairing(m);
    }

    public async Task<Response2> RequestProbeAsync(Request2 request)
    {
        var m = (StopUnpairingCommand)request;
        return (StopUnpairingResponse)await StopPairingOrUnpairing(m);
    }

    /// <summary>
    /// Unknown protocols get a NetworkError reply, but exceptions from UnpairDeviceAsync propagate
    /// to the caller.
    /// </summary>
    public async Task<Response2> RequestPairAsync(Request2 request)
    {
        var m = (UnpairDeviceCommand)request;
        var reply = new UnpairDeviceResponse(m);
        if (!protocols.TryGetValue(m.protocolId, out var protocol))
        {
            reply.Error = new NetworkError(ResourceStrings.Get(24429) + m.protocolId + ResourceStrings.Get(20608), false);
            return reply;
        }

        await protocol.UnpairDeviceAsync(m.hwId);
        return reply;
    }

    /// <summary>
    /// Any request that is not a StartPairingCommand is handled as unpairing, both when choosing
    /// the response type and when choosing the call.
    /// </summary>
    private async Task<PairingStartResponseBase> StartPairingOrUnpairing(PairingRequestBase request)
    {
        PairingStartResponseBase reply;
        if (request is StartPairingCommand)
            reply = new StartPairingResponse(request as StartPairingCommand);
        else
            reply = new StartUnpairingResponse(request as StartUnpairingCommand);

        if (!protocols.TryGetValue(request.protocolId, out var protocol))
        {
            reply.Error = new NetworkError(ResourceStrings.Get(24429) + request.protocolId + ResourceStrings.Get(20608), false);
            return reply;
        }

        try
        {
            if (request is StartPairingCommand)
            {
                // The address is added to Status before PairAsync, so it is already present while
                // pairing runs.
                Status.AddAddress(request.protocolId);
                await protocol.PairAsync(request.args);
            }
            else
            {
                Status.ForgetAddress(request.protocolId);
                await protocol.UnpairAsync(request.args);
            }
        }
        catch (Exception e)
        {
            // On failure the discovery state on Status is switched back: StartDiscovery after a
            // failed pairing, StopDiscovery after a failed unpairing.
            if (request is StartPairingCommand)
                Status.StartDiscovery();
            else
                Status.StopDiscovery();

            // Only LanriLioException and InvalidOperationException become error replies. Any other
            // exception is rethrown after the discovery state on Status has been changed.
            if (e is LanriLioException lanriLioException)
                reply.Error = lanriLioException.Error;
            else if (e is InvalidOperationException)
                reply.Error = new AuthenticationError(e.Message, false);
            else
                throw;
        }

        return reply;
    }

    /// <summary>
    /// Status discovery is switched before StopScanningAsync(true) runs. Exceptions from
    /// StopScanningAsync propagate.
    /// </summary>
    private async Task<StopResponseBase> StopPairingOrUnpairing(StopRequestBase request)
    {
        StopResponseBase reply;
        if (request is StopPairingCommand)
            reply = new StopPairingResponse(request as StopPairingCommand);
        else
            reply = new StopUnpairingResponse(request as StopUnpairingCommand);

        if (!protocols.TryGetValue(request.protocolId, out var protocol))
        {
            reply.Error = new NetworkError(ResourceStrings.Get(24429) + request.protocolId + ResourceStrings.Get(20608), false);
            return reply;
        }

        if (request is StopPairingCommand)
            Status.StartDiscovery();
        else
            Status.StopDiscovery();

        await protocol.StopScanningAsync(true);
        return reply;
    }

    /// <summary>
    /// The waiter is stored before the message is posted, so a reply that arrives immediately can
    /// still find it. If no reply comes within AppConstants.StartupDelay, the caller receives an
    /// UpdateError reply instead.
    /// </summary>
    public async Task<Response2> GetRecordAsync(Request2 request)
    {
        var taskCompletionSource = new TaskCompletionSource<Response2>();
        pendingResponses[request.RequestId] = taskCompletionSource;
        using (var cancel = new CancellationTokenSource(AppConstants.StartupDelay))
        {
            cancel.Token.Register(() =>
            {
                // Skips the timeout path when a real reply already completed the task, so that
                // reply is never replaced.
                if (taskCompletionSource.Task.IsCompleted)
                    return;

                pendingResponses.TryRemove(request.RequestId, out _);
                var msg = request.CreateResponse();
                msg.Error = new UpdateError(ResourceStrings.Get(20481), true);
                taskCompletionSource.TrySetResult(msg);
            });

            await PostMessageAsync(request);
            return await taskCompletionSource.Task;
        }
    }

    /// <summary>
    /// Looks up the waiter using the reply's Status value. A reply with no matching entry, such as
    /// one arriving after the timeout has removed it, is logged and dropped.
    /// </summary>
    public Task ApplyResultAsync(Response2 reply)
    {
        if (!pendingResponses.TryRemove(reply.Status, out var callback))
        {
            Log.Error(ResourceStrings.Get(24573) + reply.Status);
            return Task.CompletedTask;
        }

        callback.TrySetResult(reply);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Single exit point for outbound traffic, used both by the queue and directly; everything goes
    /// on the router's Bridge channel.
    /// </summary>
    public async Task PostMessageAsync(Message message)
    {
        await host.Connection.Router.RouteAsync(ChannelRouter.ChannelType.Bridge, message);
    }

    /// <summary>
    /// Always answers with a NetworkError that names the action's command.
    /// </summary>
    public InvokeProtocolActionResponse ResolveDevice(TargetedActionCommand action)
    {
        var reply = action.CreateRequest();
        reply.Error = new NetworkError(ResourceStrings.Get(24335) + ((ActionCommand)action).Command, false);
        return reply;
    }

    // The protocol named by an invoke-protocol-action command runs its actions; an unknown
    // protocol is answered as unsupported.
    public Task<Response2> RequestCalibrateAsync(Request2 request)
    {
        // The protocol's task is returned without awaiting, so its exceptions reach the caller
        // through that task.
        if (protocols.TryGetValue(((InvokeProtocolActionCommand)request).protocolId, out var protocol))
            return protocol.ExecuteCommandAsync(request);
        var reply = request.CreateResponse();
        reply.Error = new NetworkError(ResourceStrings.Get(24366) + request.Type, false);
        return Task.FromResult(reply);
    }

    /// <summary>
    /// Always answers with an error; the cast throws InvalidCastException if the request is not a
    /// ProbeRequest.
    /// </summary>
    public Response2 ReadRecord(Request2 request)
    {
        return new ProbeResponse((ProbeRequest)request) { Error = new NetworkError(ResourceStrings.Get(24366) + request.Type, false) };
    }

    /// <summary>
    /// This and the next four methods delegate device persistence and state straight to the peer
    /// manager in Status.
    /// </summary>
    public async Task SaveDeviceAsync(DeviceBase device, bool enabled, bool notify)
    {
        await Status.ConnectPeerAsync(device, enabled, notify);
    }

    public async Task RemoveDeviceAsync(DeviceBase device)
    {
        await Status.DisconnectPeerAsync(device);
    }

    public async Task EnableDeviceAsync(DeviceBase device, bool enabled)
    {
        await Status.SetPeerEnabledAsync(device, enabled);
    }

    public void ResetDevice(DeviceBase device)
    {
        Status.ClearDevice(device);
    }

    public async Task RemoveByIdAsync(string id)
    {
        await Status.RemovePeerAsync(id);
    }

    /// <summary>
    /// Rate-limited per key, where the key is ProtocolId plus deviceId, or ProtocolId plus source
    /// when deviceId is null. The first alert for a key compares against MinValue and is always
    /// sent. Example: with a rate of 60 s and a stored time of 10:00:00, an event at 10:00:30 is
    /// dropped, and one at 10:01:05 is sent and stored.
    /// </summary>
    public async Task LogEventAsync(ProtocolBase protocol, DateTimeOffset timestamp, string source, string deviceId)
    {
        if (!Config.EmergencyAlertReporting)
            return;

        var reportKey = protocol.ProtocolId + (deviceId != null ? ResourceStrings.Get(20533) + deviceId : ResourceStrings.Get(20535) + source);

        // Rate limit these
        using (await reportLock.LockAsync())
        {
            DateTimeOffset last;
            if (!lastReports.TryGetValue(reportKey, out last))
                last = DateTimeOffset.MinValue;
            if (DateTimeOffset.Now.Subtract(last) <= Config.Profile.EmergencyReportRate)
                return;
            // The event's own timestamp is stored, not the current time, and it is stored before
            // sending, so a failed post still counts toward the limit.
            lastReports[reportKey] = timestamp;

            var location = await host.GetLocationAsync();
            await PostMessageAsync(new EmergencyAlertEvent(ResourceStrings.Get(4686), deviceId, protocol.ProtocolId, source, location));
        }
    }

    /// <summary>
    /// The device's last-seen time, range and RSSI are always updated, even when nothing is
    /// reported.
    /// </summary>
    public async Task SetRangeAsync(DeviceBase device, string hwId, RegistryDevice.Range sendingIn, short? rssi = null)
    {
        device.LastSeen = DateTimeOffset.Now;
        device.SignalRange = sendingIn;
        device.Rssi = rssi;

        var reporting = Config.DeviceRangeReporting;
        var hardwareId = device.HwId;
        // With All, every device is reported. With Known, only devices with a non-null HwId that
        // Status already holds are reported. Any other setting reports nothing.
        if (reporting != DeviceRangeReporting.All &&
            (reporting != DeviceRangeReporting.Known || hardwareId == null || !Status.ContainsPeer(hardwareId)))
            return;

        // The device can also suppress the report by returning no range for the current Config.
        var rangeToReport = device.GetRangeToReport(Config);
        if (!rangeToReport.HasValue)
            return;

        var location = await host.GetLocationAsync();
        await PostMessageAsync(new DeviceRangeUpdateEvent(ResourceStrings.Get(4686), device.DeviceId, device.Protocol.ProtocolId, hwId, rangeToReport.Value, rssi, location, device.SecondsSinceSeen));
    }

    /// <summary>
    /// A device already found by id is logged and answered as success without being enabled again.
    /// Otherwise it is looked up by name. If that fails, it is created through the named protocol,
    /// which requires a protocolId.
    /// </summary>
    public async Task<Response2> RequestUnsubscribeAsync(Request2 request)
    {
        var m = (EnableDeviceCommand)request;
        var reply = new EnableDeviceResponse(m);
        var device = Status.GetPeerById(((DeviceCommandBase)m).hwId);
        if (device != null)
        {
            Log.Info(ResourceStrings.Get(20539) + ((DeviceCommandBase)m).hwId);
            return reply;
        }

        device = Status.GetPeerByName(((DeviceCommandBase)m).hwId);
        if (device == null)
        {
            if (m.protocolId == null)
            {
                reply.Error = new NetworkError(ResourceStrings.Get(20545) + ((DeviceCommandBase)m).hwId + ResourceStrings.Get(20598), false);
                return reply;
            }

            if (!protocols.TryGetValue(m.protocolId, out var protocol))
            {
                reply.Error = new NetworkError(ResourceStrings.Get(20520) + m.protocolId + ResourceStrings.Get(20546), false);
                return reply;
            }

            device = await protocol.AddDevice(((DeviceCommandBase)m).hwId, m.hwId);
            // The new device is saved to Status only when the command's hwId is non-null.
            if (m.hwId != null)
                await Status.UpdateDeviceAsync(device);
        }

        // Failures while updating state or enabling are returned as a TimeoutError reply, not
        // thrown.
        try
        {
            await Status.UpdateDeviceStateAsync(device, m.hwId);
            await device.SetEnabledAsync(true);
        }
        catch (Exception e)
        {
            reply.Error = new TimeoutError(string.Format(ResourceStrings.Get(20878), ((DeviceCommandBase)m).hwId, e), false);
        }

        return reply;
    }

    /// <summary>
    /// An unknown device is logged and answered as success. A non-permanent device is also removed
    /// from its protocol.
    /// </summary>
    public async Task<Response2> RequestEnumerateAsync(Request2 request)
    {
        var m = (DeviceCommandBase)request;
        var reply = new DisableDeviceResponse(m as DisableDeviceCommand);
        var device = Status.GetPeerById(m.hwId);
        if (device == null)
        {
            Log.Info(ResourceStrings.Get(20935) + m.hwId);
            return reply;
        }

        try
        {
            await device.SetEnabledAsync(false);
            if (!device.IsPermanent)
                await device.Protocol.RemoveDevice(device);
        }
        catch (Exception e)
        {
            reply.Error = new TimeoutError(string.Format(ResourceStrings.Get(20981), m.hwId, e), false);
        }

        // Runs even when disabling or removal failed, so the device always leaves Status.
        await Status.DeleteDeviceAsync(device);
        return reply;
    }

    public async Task<Response2> RequestReadAsync(Request2 request)
    {
        var m = (StartScanCommand)request;
        var reply = new StartScanResponse(m);
        var protocolFilter = m.protocolIds;
        try
        {
            await StartProtocols(protocolFilter, true);
        }
        catch (Exception e)
        {
            // If ProtocolIds is null, the ids of all registered protocols are listed instead.
            reply.Error = new TimeoutError(string.Format(ResourceStrings.Get(20787), string.Join(ResourceStrings.Get(11552), protocolFilter ?? (IEnumerable<string>)protocols.Keys), e), false);
        }

        return reply;
    }

    /// <summary>
    /// An unknown panel throws a LanriLioException instead of returning an error reply. Panel
    /// responses go to the device's HandlePanelResponse through the handler set on the command, and
    /// the caller receives null here.
    /// </summary>
    public async Task<Response2> RequestStatusAsync(Request2 request)
    {
        var m = (PanelCommandBase)request;
        var device = Status.GetPeerById(m.PanelId);
        if (device == null)
            throw new LanriLioException(new NetworkError(ResourceStrings.Get(8274), true));

        m.Handler = new Request2.RequestHandler(device.HandlePanelResponse);
        await device.SendPanelCommandAsync(m);
        return null;
    }

    /// <summary>
    /// Only enqueues; delivery happens later when the queue calls PostMessageAsync.
    /// </summary>
    public async Task DispatchAsync(Message message)
    {
        await messageQueue.EnqueueAsync(message);
    }
}
