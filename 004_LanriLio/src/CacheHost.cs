/*
 * Manages the UI connections and the local input WebSocket servers. Incoming messages are wrapped
 * by CreateRequest into requests with a handler attached and queued, and the queue forwards them
 * to the router. Connection ids and IUiConnection objects are kept in two inverse maps, and the
 * stream capabilities that devices report and watch decide whether DispatchMessageAsync delivers a
 * message. Once StartAsync has run and a port range is configured, network change events create
 * one server per preferred address. signalLock serializes start, stop, config changes,
 * registration and those network events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Nito.AsyncEx;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using LanriLio;
using LanriLio.Network;
using LanriLio.Util;
using LanriLio.UiConnection;

using static LanriLio.Constants;


internal class CacheHost
{
    static readonly Logger logger = Logger.GetInstance(TAG, typeof(CacheHost).Name);

    readonly ServiceHost host;
    readonly MessageQueueService messageQueue;

    internal IUiConnection CurrentConnection { get; set; }
    /// <summary>
    /// connections and iports are inverse maps; registration and unregistration add and remove both
    /// entries together.
    /// </summary>
    readonly ConcurrentDictionary<long, IUiConnection> connections;
    readonly ConcurrentDictionary<IUiConnection, long> iports;

    /// <summary>
    /// ApplyConfigAsync sets or clears both ends together, and LocalConnectionOpen does nothing
    /// unless both are set.
    /// </summary>
    int? iportStart;
    int? iportEnd;


    // devices reporting their video/audio streams
    readonly ConcurrentDictionary<string, HashSet<string>> reporters;
    // devices watching a video/audio stream
    readonly ConcurrentDictionary<long, HashSet<string>> watchers;


    /// <summary>
    /// didstart is set by StartAsync and cleared by StopAsync. didconnect is true while this object
    /// is subscribed to the network monitor. Both change only under signalLock.
    /// </summary>
    bool didstart;
    bool didconnect;
    AsyncLock signalLock = new AsyncLock();

    // Object storing addresses of local interfaces and websocket servers.
    Dictionary<IPAddress, WebSocketServerHost> localInputServers;

    readonly NetworkMonitor2 networkMonitor = NetworkMonitor2.NetworkMonitorFactory.Create();

    public CacheHost(ServiceHost host1)
    {
        host = host1;
        messageQueue = new MessageQueueService(new MessageHandler2(ForwardMessageAsync), 10, TAG);

        connections = new ConcurrentDictionary<long, IUiConnection>();
        iports = new ConcurrentDictionary<IUiConnection, long>();
        localInputServers = new Dictionary<IPAddress, WebSocketServerHost>();

        reporters = new ConcurrentDictionary<string, HashSet<string>>();
        watchers = new ConcurrentDictionary<long, HashSet<string>>();
    }

    /// <summary>
    /// Keeps active Wi-Fi and Ethernet interfaces, puts Wi-Fi first (false sorts before true),
    /// keeps IPv4 addresses and returns at most the first one. With one Wi-Fi and one Ethernet
    /// address, only the Wi-Fi address is returned.
    /// </summary>
    List<IPAddress> GetPreferredIPAddresses()
    {
        var networks = networkMonitor.GetServices();

        var networkTypes = new NetworkType[] {
            NetworkType.Wifi,
            NetworkType.Ethernet
        };

        var interfaces = networks.Where(n =>
                                        networkTypes.Contains(n.Type) && n.IsActive)
                                 .OrderBy(n => n.Type != NetworkType.Wifi);

        var addresses = new List<IPAddress>();

        foreach (var nw in interfaces)
        {
            foreach (var address in nw.Addresses)
            {
                if (address.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    continue;
                addresses.Add(address.Address);
            }
        }

        // The list is empty when no interface matches, so the caller then stops every running
        // server.
        addresses = addresses.Take(1).ToList();

        return addresses;
    }

    /// <summary>
    /// Runs as an event handler, so it takes the lock itself. It returns once LocalConnectionClosed
    /// has run, which drops events that arrive late.
    /// </summary>
    async void NetworkAddressChanged(Object sender, NetworksChangedArgs args)
    {
        using (await signalLock.LockAsync())
        {
            if (!didconnect)
                return;

            try
            {
                // The keys are copied to an array because localInputServers is changed in the
                // loops below.
                var oldAddresses = localInputServers.Keys.ToArray();
                var newAddresses = GetPreferredIPAddresses();

                var shouldReportInputServers = false;

                foreach (var newAddress in newAddresses.Except(oldAddresses))
                {
                    // The port range is non-null here, because didconnect is only true after
                    // LocalConnectionOpen checked both ends under the same lock.
                    var inputServer = new WebSocketServerHost(
                        newAddress,
                        iportStart.Value, iportEnd.Value,
                        host.Config.Pfx, host.Config.AccessToken, host.Config.CrtChain,
                        this, host.Router
                    );
                    // A server that fails to start is not stored, so a later change event tries
                    // its address again.
                    if (inputServer.TryStart())
                    {
                        localInputServers.Add(newAddress, inputServer);
                        shouldReportInputServers = true;
                    }
                }

                foreach (var oldAddress in oldAddresses.Except(newAddresses))
                {
                    localInputServers[oldAddress].Stop();
                    localInputServers.Remove(oldAddress);
                    shouldReportInputServers = true;
                }

                // A report is sent only when the set of servers changed.
                if (shouldReportInputServers)
                    ReportInputServers();
            }
            catch (Exception exc)
            {
                logger.Error($"UiConnection.NetworkAddressChanged: {exc}");
            }
        }
    }

    /// <summary>
    /// Lists only the started servers as address/port pairs under the TPF_msg key and sends them
    /// without awaiting. ObserveExceptions handles any failure of the send.
    /// </summary>
    void ReportInputServers()
    {
        var inputServers = new List<LocalInputServer>();

        foreach (var inputServer in localInputServers.Values)
        {
            if (!inputServer.IsStarted)
                continue;

            inputServers.Add(
                new LocalInputServer { Address = inputServer.Address.ToString(), Port = inputServer.Port }
            );
        }

        var msg = new JObject {
            [TPF_msg] = JToken.FromObject(inputServers)
        };

        TaskExtensions2.ObserveExceptions(host.SendJsonAsync(msg, ResourceStrings.Lookup(1000)), true);
    }

    /// <summary>
    /// Serialized with the JSON names "address" and "port".
    /// </summary>
    internal class LocalInputServer
    {
        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "port")]
        public int Port { get; set; }
    }

    /// <summary>
    /// Does nothing if already connected or if the port range is incomplete. It creates no servers
    /// itself: they appear only when the monitor raises ServiceDiscovered.
    /// </summary>
    void LocalConnectionOpen()
    {
        if (didconnect)
            return;

        if (iportStart == null)
            return;
        if (iportEnd == null)
            return;

        networkMonitor.ServiceDiscovered += NetworkAddressChanged;
        networkMonitor.StartSearch();

        didconnect = true;
    }

    /// <summary>
    /// Undoes LocalConnectionOpen, stopping and discarding every server. Callers hold signalLock.
    /// </summary>
    void LocalConnectionClosed()
    {
        if (!didconnect)
            return;

        var pm = networkMonitor;
        pm.StopSearch();
        pm.ServiceDiscovered -= NetworkAddressChanged;
        foreach (var inputServer in localInputServers.Values)
            inputServer.Stop();
        localInputServers.Clear();
        didconnect = false;
    }

    /// <summary>
    /// When both ends are set and differ from the current range, a running host closes and reopens
    /// its local connection. Example: 5000–5010 applied twice causes no restart, and a later
    /// 5000–5020 restarts it. If either end is null, the range is cleared and the connection
    /// closed.
    /// </summary>
    public async Task ApplyConfigAsync(Config config)
    {
        using (await signalLock.LockAsync())
        {
            try
            {
                if (config.LocalInputPortEnd != null
                           && config.LocalInputPortStart != null)
                {
                    if (iportStart == config.LocalInputPortStart
                               && iportEnd == config.LocalInputPortEnd
                           )
                        // If START is repeated with the same PORT_RANGE value, then it is ignored.
                        return;

                    // Before StartAsync this only stores the range, and StartAsync opens the
                    // connection later.
                    iportStart = config.LocalInputPortStart;
                    iportEnd = config.LocalInputPortEnd;

                    if (didstart)
                    {
                        LocalConnectionClosed();
                        LocalConnectionOpen();
                    }
                }
                else
                {
                    iportStart = null;
                    iportEnd = null;

                    if (didstart)
                        LocalConnectionClosed();
                }
            }
            catch (Exception exc)
            {
                logger.Error($"OnSignal: {exc}");
            }
        }
    }

    public async Task StartAsync()
    {
        logger.Debug("OnStart");

        using (await signalLock.LockAsync())
        {
            if (didstart)
                return;

            // The queue starts before the local connection is opened.
            await messageQueue.StartAsync();
            LocalConnectionOpen();
            didstart = true;

            logger.Info("OnStart done");
        }
    }

    public async Task StopAsync()
    {
        logger.Debug("OnStop");

        using (await signalLock.LockAsync())
        {
            if (!didstart)
                return;

            // With didstart false, later registration calls return without doing anything.
            didstart = false;
            await messageQueue.StopAsync();
            LocalConnectionClosed();

            connections.Clear();
            iports.Clear();

            logger.Info("OnStop done");
        }
    }

    /// <summary>
    /// The queue handler: each dequeued message goes to the router's UiConnectionManager channel.
    /// </summary>
    public async Task ForwardMessageAsync(Message msg)
    {
        await host.Router.RouteAsync(ChannelRouter.ChannelType.UiConnectionManager, msg);
    }

    /// <summary>
    /// Reuses msg when it is already a Request2, otherwise wraps it in the command type matching
    /// its Type, and sets the handler. Any other type becomes a new ProbeRequest handled by the
    /// router's WrapAdapter, even when msg is already a Request2.
    /// </summary>
    Request2 CreateRequest(Message msg)
    {
        Request2 request = msg as Request2;
        var msgType = msg.Type;

        if (msgType == ResourceStrings.Lookup(570))
        {
            request = request ?? new StartLocalConnectionCommand(msg);
            request.Handler = new Request2.RequestHandler(HandleStartLocalConnectionAsync);
            return request;
        }

        if (msgType == ResourceStrings.Lookup(2336))
        {
            request = request ?? new UpdateLocalInputCapabilitiesCommand(msg);
            request.Handler = new Request2.RequestHandler(HandleUpdateLocalInputCapabilities);
            return request;
        }

        if (msgType == ResourceStrings.Lookup(541))
        {
            request = request ?? new SetUiCapabilitiesCommand(msg);
            request.Handler = new Request2.RequestHandler(HandleSetUiCapabilities);
            return request;
        }

        request = new ProbeRequest(msg, ResourceStrings.Lookup(1699) + msg.Type);
        request.Handler = new Request2.RequestHandler(host.Router.WrapAdapter);
        return request;
    }

    // Register the streams watched by a UI connection.
    Task<Response2> HandleSetUiCapabilities(Request2 request)
    {
        logger.Debug(ResourceStrings.Lookup(1758));

        var command = (SetUiCapabilitiesCommand)request;
        // Replaces any earlier set for this UUID. The long key matches the destination id parsed
        // in MatchesSubscription.
        watchers[command.UUID] = command.Capabilities;

        return Task.FromResult<Response2>(null);
    }

    public async Task EnqueueMessageAsync(Message msg)
    {
        await messageQueue.EnqueueAsync(CreateRequest(msg));
    }

    // Register the streams reported by a local input.
    Task<Response2> HandleUpdateLocalInputCapabilities(Request2 request)
    {
        logger.Debug(ResourceStrings.Lookup(1764));

        var command = (UpdateLocalInputCapabilitiesCommand)request;
        var response = new UpdateLocalInputCapabilitiesResponse(command);
        // Keyed by the string id that MatchesSubscription reads from the reporting side.
        reporters[command.UUID] = command.Capabilities;

        return Task.FromResult<Response2>(response);
    }

    async Task<Response2> HandleStartLocalConnectionAsync(Request2 request)
    {
        var command = (StartLocalConnectionCommand)request;
        var response = new StartLocalConnectionResponse(command);
        // Binds the command's UUID to whatever CurrentConnection is at that moment.
        await ConnectAsync(command.UUID);
        return response;
    }

    public async Task ConnectAsync(long connectionid)
    {
        await RegisterConnectionAsync(connectionid, CurrentConnection);
    }

    public async Task DisconnectAsync()
    {
        await UnregisterConnectionAsync(CurrentConnection);
    }

    /// <summary>
    /// An id already bound to another connection is unbound first. If conn is already bound under
    /// another id, iports.TryAdd fails, so the new connections entry is removed and the call
    /// throws. Example: A at 7, then A at 8 adds 8→A, fails on A→7, removes 8 and throws.
    /// </summary>
    public async Task RegisterConnectionAsync(long connectionid, IUiConnection conn)
    {
        using (await signalLock.LockAsync())
        {
            if (!this.didstart)
                return;

            logger.Debug($"register_ui_connection: connectionid = {connectionid}");

            // If there is already a link from connectionid to another ui_conn, drop it.
            IUiConnection x;
            if (this.connections.TryGetValue(connectionid, out x))
                UnregisterUiConnection(x);

            if (!this.connections.TryAdd(connectionid, conn))
                throw new LanriLioException(new NetworkError("Could not register ui connection.", false));
            if (!this.iports.TryAdd(conn, connectionid))
            {
                // Undo the changes.
                this.connections.TryRemove(connectionid, out x);
                throw new LanriLioException(new NetworkError("Could not register ui connection.", false));
            }
        }
    }

    // Unregister a UiConnection. Some other UiConnection object may exist with the same connectionId. But it is unsupported.
    public async Task UnregisterConnectionAsync(IUiConnection conn)
    {
        using (await signalLock.LockAsync())
        {
            if (!didstart)
                return;

            UnregisterUiConnection(conn);
        }
    }

    // Unregister a UiConnection. Some other UiConnection object may exist with the same connectionId. But it is unsupported.
    // Take lock signalLock externally.
    void UnregisterUiConnection(IUiConnection conn)
    {
        long connectionid;
        // The connection is found through iports, so a connection that was never registered causes
        // no change.
        if (!this.iports.TryRemove(conn, out connectionid))
            return;

        logger.Debug($"UnregisterUiConnection: connectionId = {connectionid}");

        IUiConnection uiconn;
        this.connections.TryRemove(connectionid, out uiconn);
    }

    /// <summary>
    /// Parses the second dot-separated field. "a" gives null, "a.12" gives 12, "a.12.3" gives 12,
    /// and "a.b" makes long.Parse throw.
    /// </summary>
    long? GetMessageConnectionId(string id)
    {
        var fields = id.Split('.');
        if (fields.Length < 2)
            return null;
        return long.Parse(fields[1]);
    }

    /// <summary>
    /// Sources without the expected prefix give false, prefixed sources without an id give true,
    /// and otherwise the id must be registered.
    /// </summary>
    public bool HasConnection(string src)
    {
        if (!src.StartsWith(ResourceStrings.Lookup(4976)))
            return false;
        long? connectionId = GetMessageConnectionId(src);
        if (!connectionId.HasValue)
            return true;
        return connections.ContainsKey(connectionId.Value);
    }

    /// <summary>
    /// Filters only two-field source and destination pairs whose prefixes match one of the two
    /// known orders. Every other shape passes with true. The reporter id is always the string on
    /// the 1568-prefixed side and the watcher id the number on the other side.
    /// </summary>
    public bool MatchesSubscription(Message msg)
    {
        try
        {
            var srcFields = msg.Src.Split('.');
            var dstFields = msg.Dst.Split('.');

            int count = dstFields.Length;
            const int contentIdExpectedLength = 2;

            if (count != contentIdExpectedLength)
                return true;
            if (srcFields.Length != contentIdExpectedLength)
                return true;

            string srcId;
            long dstId;

            if (srcFields[0] == ResourceStrings.Lookup(1568) && dstFields[0] == ResourceStrings.Lookup(4976))
            {
                srcId = srcFields[1];
                dstId = long.Parse(dstFields[1]);
            }
            else if (srcFields[0] == ResourceStrings.Lookup(4976) && dstFields[0] == ResourceStrings.Lookup(1568))
            {
                dstId = long.Parse(srcFields[1]);
                srcId = dstFields[1];
            }
            else
                return true;

            HashSet<string> reporter, watcher;
            if (reporters.TryGetValue(srcId, out reporter))
            {
                if (watchers.TryGetValue(dstId, out watcher))
                {
                    // Delivery is allowed only if the two sets share a stream: reporter {a,b} and
                    // watcher {b} pass, while {a} and {b} do not.
                    return (reporter.Intersect(watcher).Count() > 0);
                }
            }
        }
        catch (Exception exc)
        {
            logger.Error($"CheckStreamSrcWatcher: Exception {exc}");
        }
        // Reached when either set is missing or parsing threw.
        return false;
    }

    public async Task DispatchMessageAsync(Message msg)
    {
        // The id is parsed before filtering, so a non-numeric second field throws here.
        long? connectionId = GetMessageConnectionId(msg.Dst);

        if (!MatchesSubscription(msg))
        {
            logger.Info(ResourceStrings.Lookup(2047));
            return;
        }

        if (!connectionId.HasValue)
        {
            // Messages without an id go to CurrentConnection.
            await CurrentConnection.DispatchMessageAsync(msg);
            return;
        }

        IUiConnection conn;
        if (connections.TryGetValue(connectionId.Value, out conn))
            await conn.DispatchMessageAsync(msg);
        else
            logger.Debug(ResourceStrings.Lookup(1805) + msg.Type);
    }
}
