using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Network;
using LanriLio.UiConnection;
using LanriLio.Util;

/// <summary>
/// The bridge service's host, made once by Instantiate when the Android service starts. It creates
/// the channel router, the UI connection manager (CacheHost), the protocol bridge with its
/// protocols, the media relay routes and the edge session, joins them through the router, and
/// answers the messages addressed to the bridge itself (the LanriLio channel) and the relay
/// commands (the MediaProxy channel).
/// </summary>
internal class ServiceHost
{
    static readonly Logger log = Logger.GetInstance("ServiceHost", "LanriLio");

    /// <summary>Version of the edge session protocol this bridge speaks.</summary>
    public const string ProtocolVersion = "4";

    /// <summary>Who asks for a minimum power mode.</summary>
    public enum ModeVoter
    {
        Ui,
        Edge,
    }

    /// <summary>
    /// The messages this host answers itself: the router's type id of each request (the ids
    /// ChannelRouter sends to the LanriLio channel), how it is read, how it is answered and the
    /// type id its answer travels under (ids the router takes from the LanriLio channel). The text
    /// behind these ids is not part of this source, so their pairing with the commands is this
    /// table's own.
    /// </summary>
    readonly Dictionary<string, (Func<Message, Request2> read, Func<Request2, Task<Response2>> answer, int responseId)> commands;

    /// <summary>
    /// The protocol bridge's and the discovery service's requests, read and answered as in
    /// <see cref="commands"/>: the router's type id of each (those ChannelRouter sends to the
    /// Bridge channel) and the one its answer travels under (taken from the Bridge channel). The
    /// router's grouping of the ids is kept (discovery on/off, the protocol commands, the device
    /// controller commands); within a group the pairing is this table's own.
    /// </summary>
    readonly Dictionary<string, (Func<Message, Request2> read, Func<Request2, Task<Response2>> answer, int responseId)> bridgeCommands;

    readonly string appVersion;
    readonly Dictionary<ModeVoter, ModeProfileId> modeVotes = new Dictionary<ModeVoter, ModeProfileId>();
    readonly CancellationTokenSource edgeCancellation = new CancellationTokenSource();
    JObject preferences = new JObject();
    LocalUiConnection localConnection;
    ConnectivityReceiver connectivity;
    Task edgeTask;

    /// <summary>
    /// The relay commands, read and answered as in <see cref="commands"/>: the router's type id of
    /// each (the one its class's (source, destination) constructor gives; ChannelRouter sends them to
    /// the MediaProxy channel) and the one its answer travels under (taken from the MediaProxy
    /// channel). The router's grouping of the answer ids is kept (to the bridge, to the edge, to an
    /// adapter or the edge); within a group the pairing is this table's own.
    /// </summary>
    readonly Dictionary<string, (Func<Message, Request2> read, Func<Request2, Task<Response2>> answer, int responseId)> proxyCommands;

    public Config Config { get; private set; } = new Config();
    public ChannelRouter Router { get; } = new ChannelRouter();
    public CacheHost UiConnections { get; }
    public ProtocolHost ProtocolHost { get; }
    public ProtocolBridge Bridge { get; }
    public BridgeDiscoveryService Discovery { get; }
    public RouteRegistry Routes { get; } = new RouteRegistry("media");
    public WebSocketClient Edge { get; }
    public AdapterHost Adapters { get; }

    /// <summary>This bridge's id on the edge session (source of what it sends).</summary>
    public string AndroidId => Config.BridgeId;

    /// <summary>The edge server's id (destination of what the bridge sends).</summary>
    public string ServerId { get; set; }

    public event EventHandler HaltRequest;
    public event EventHandler UiHeartbeatMissed;

    ServiceHost(string appVersion)
    {
        this.appVersion = appVersion;
        UiConnections = new CacheHost(this);
        ProtocolHost = new ProtocolHost(this, new AsyncLocationProvider(new LocationService()));
        Bridge = new ProtocolBridge(ProtocolHost);
        Discovery = new BridgeDiscoveryService(ProtocolHost) { Controller = Bridge };
        Bridge.Status = Discovery;
        Edge = new WebSocketClient(this);
        Adapters = new AdapterHost(this);
        Edge.MessageArrived = e => Router.RouteAsync(ChannelRouter.ChannelType.UpperEdge, e.Message);
        Edge.Reconnected = () => ReportEdgeStatusAsync(true);
        Edge.ClientClosed = EdgeClosedAsync;

        Router.UiHandler = UiConnections.DispatchMessageAsync;
        Router.UiConnectionManagerHandler = UiConnections.EnqueueMessageAsync;
        Router.IsLocalClient = UiConnections.HasConnection;
        Router.LanriLioHandler = m => AnswerAsync(ChannelRouter.ChannelType.LanriLio, commands, m);
        Router.BridgeHandler = HandleBridgeMessageAsync;
        Router.UpperEdgeHandler = SendToEdgeAsync;
        Router.AdapterManagerHandler = Adapters.HandleMessageAsync;
        Router.MediaProxyHandler = m => AnswerAsync(ChannelRouter.ChannelType.MediaProxy, proxyCommands, m);
        Router.IsKnownAdapter = Adapters.IsRunning;
        proxyCommands = new Dictionary<string, (Func<Message, Request2>, Func<Request2, Task<Response2>>, int)>
        {
            [ResourceStrings.Lookup(2191)] = (m => new StartProxyCommand(m), StartProxyAsync, 619),
            [ResourceStrings.Lookup(2237)] = (m => new StopProxyCommand(m), StopProxyAsync, 926),
            [ResourceStrings.Lookup(2258)] = (m => new GetProxyMapCommand(m), GetProxyMapAsync, 908),
            [ResourceStrings.Lookup(2241)] = (m => new AddProxyMapCommand(m), AddProxyMapAsync, 928),
            [ResourceStrings.Lookup(2292)] = (m => new RemoveProxyMapCommand(m), RemoveProxyMapAsync, 980),
            [ResourceStrings.Lookup(284)] = (m => new EnableProxyDeviceCommand(m), async r => { await Routes.StartAsync(); return r.CreateResponse(); }, 598),
            [ResourceStrings.Lookup(309)] = (m => new DisableProxyDeviceCommand(m), async r => { await Routes.StopAsync(); return r.CreateResponse(); }, 588),
        };

        commands = new Dictionary<string, (Func<Message, Request2>, Func<Request2, Task<Response2>>, int)>
        {
            [ResourceStrings.Lookup(8023)] = (m => new GetInfoCommand(m), GetInfoAsync, 339),
            [ResourceStrings.Lookup(4251)] = (m => new SetPreferencesCommand(m), SetPreferencesAsync, 321),
            [ResourceStrings.Lookup(4229)] = (m => new SetMinModeCommand(m, IsFromUi(m) ? ModeVoter.Ui : ModeVoter.Edge), SetMinModeAsync, 369),
            [ResourceStrings.Lookup(8046)] = (m => new UiConnectionStatusChangeCommand(m), UiConnectionStatusChangeAsync, 367),
            [ResourceStrings.Lookup(4277)] = (m => new ShutdownCommand(m), ShutdownAsync, 652),
            [ResourceStrings.Lookup(4306)] = (m => new HintReconnectEdgeCommand(m), HintReconnectEdgeAsync, 679),
            [ResourceStrings.Lookup(7974)] = (m => new ConfigureCommand(m), ConfigureAsync, 730),
            [ResourceStrings.Lookup(8006)] = (m => new LoginCommand(m), LoginAsync, 708),
            [ResourceStrings.Lookup(8056)] = (m => new LogoutCommand(m), LogoutAsync, 759),
        };
        bridgeCommands = new Dictionary<string, (Func<Message, Request2>, Func<Request2, Task<Response2>>, int)>
        {
            [ResourceStrings.Lookup(2286)] = (m => new EnableDiscoveryCommand(m), Discovery.GetConfigAsync, 3902),
            [ResourceStrings.Lookup(2049)] = (m => new DisableDiscoveryCommand(m), Discovery.GetStateAsync, 3926),
            [ResourceStrings.Lookup(2105)] = (m => new GetProtocolInfoCommand(m), Bridge.RequestWriteAsync, 3919),
            [ResourceStrings.Lookup(2128)] = (m => new ConfigureProtocolCommand(m), Bridge.RequestExecAsync, 3939),
            [ResourceStrings.Lookup(2121)] = (m => new UnconfigureProtocolCommand(m), Bridge.RequestSubscribeAsync, 155),
            [ResourceStrings.Lookup(2148)] = (m => new StartPairingCommand(m), Bridge.RequestUnpairAsync, 177),
            [ResourceStrings.Lookup(2456)] = (m => new StopPairingCommand(m), Bridge.RequestResetAsync, 173),
            [ResourceStrings.Lookup(2444)] = (m => new StartUnpairingCommand(m), Bridge.RequestUpdateAsync, 198),
            [ResourceStrings.Lookup(2467)] = (m => new StopUnpairingCommand(m), Bridge.RequestProbeAsync, 251),
            [ResourceStrings.Lookup(2517)] = (m => new UnpairDeviceCommand(m), Bridge.RequestPairAsync, 239),
            [ResourceStrings.Lookup(2510)] = (m => new InvokeProtocolActionCommand(m), Bridge.RequestCalibrateAsync, 6),
            [ResourceStrings.Lookup(2530)] = (m => new EnableDeviceCommand(m), Bridge.RequestUnsubscribeAsync, 56),
            [ResourceStrings.Lookup(2327)] = (m => new DisableDeviceCommand(m), Bridge.RequestEnumerateAsync, 45),
            [ResourceStrings.Lookup(2308)] = (m => new StartScanCommand(m), Bridge.RequestReadAsync, 71),
            [ResourceStrings.Lookup(2372)] = (m => new UpdateDeviceWatchListCommand(m), Discovery.GetInfoAsync, 406),
            [ResourceStrings.Lookup(2401)] = (m => new SilenceDeviceDiscoveryCommand(m), Discovery.GetStatusAsync, 432),
            [ResourceStrings.Lookup(2691)] = (m => new EnableReportControllerDevicesCommand(m), Discovery.GetHistoryAsync, 467),
            [ResourceStrings.Lookup(2724)] = (m => new DisableReportControllerDevicesCommand(m), Discovery.GetSummaryAsync, 501),
        };
    }

    /// <summary>Creates the host and starts everything it holds.</summary>
    public static async Task<ServiceHost> Instantiate(string appVersion)
    {
        var host = new ServiceHost(appVersion);
        await host.StartAsync();
        return host;
    }

    /// <summary>
    /// A message for the protocol bridge: a request of the bridge or of discovery is answered by
    /// its handler; a panel command (under the type its class is sent with) goes to the device it
    /// names, which answers it later; anything else is a reply to a request the bridge sent.
    /// </summary>
    async Task HandleBridgeMessageAsync(Message message)
    {
        if (bridgeCommands.ContainsKey(message.Type))
        {
            await AnswerAsync(ChannelRouter.ChannelType.Bridge, bridgeCommands, message);
            return;
        }
        Request2 request = null;
        if (message.Type == ResourceStrings.Lookup(6226))
            request = new SetPanelPVarCommand(message);
        else if (message.Type == ResourceStrings.Lookup(6550))
            request = new ExecPanelCmdCommand(message);
        else if (message.Type == ResourceStrings.Lookup(6615))
            request = new RefreshPanelPVarsCommand(message);
        else if (message.Type == ResourceStrings.Lookup(6422))
            request = new UpdatePanelPVarPolicyCommand(message);
        else if (message.Type == ResourceStrings.Lookup(6488))
            request = new ExecPanelProtocolCmdCommand(message);

        if (request == null)
        {
            await Bridge.ApplyResultAsync(new Response2(message));
            return;
        }
        Response2 response = await Bridge.RequestStatusAsync(request);
        if (response != null)
            await Router.RouteAsync(ChannelRouter.ChannelType.Bridge, response);
    }

    async Task StartAsync()
    {
        log.Info("Starting " + appVersion);
        Router.Start();
        foreach (ProtocolBase protocol in CreateProtocols())
        {
            protocol.DeviceKey = Bridge;
            Bridge.ReleaseDevice(protocol);
        }
        await Discovery.StartAsync();
        await Bridge.InitializeAsync();
        await UiConnections.StartAsync();
        await Routes.StartAsync();
        connectivity = new ConnectivityReceiver(this);
        log.Info("Started");
    }

    /// <summary>The protocols this bridge serves.</summary>
    IEnumerable<ProtocolBase> CreateProtocols()
    {
        yield return new HandlerProtocol(ProtocolHost);
        yield return new HueProtocol(ProtocolHost);
        yield return new SensorsProtocol(ProtocolHost);
        yield return new DeviceBridgeProtocol(ProtocolHost);
        // The Bluetooth protocols refuse to be made on a phone without the feature or an adapter.
        foreach (ProtocolBase protocol in new[] { IfSupported(() => new BleDeviceScanner(ProtocolHost)), IfSupported(() => new PkSppDeviceProvider(ProtocolHost)) })
            if (protocol != null)
                yield return protocol;
    }

    static ProtocolBase IfSupported(Func<ProtocolBase> create)
    {
        try
        {
            return create();
        }
        catch (InvalidOperationException e)
        {
            log.Info(e.Message);
            return null;
        }
    }

    /// <summary>Joins the UI transport and the host's own UI connection to each other.</summary>
    public void SetUiTransport(IUiTransport transport)
    {
        localConnection = new LocalUiConnection(this) { UiTransport = transport };
        transport.LocalConnection = localConnection;
        UiConnections.CurrentConnection = localConnection;
    }

    /// <summary>Registers the app's own UI as a connection of the UI connection manager.</summary>
    public Task InitUiConnection() => UiConnections.RegisterConnectionAsync(0, localConnection);

    public async Task Terminate(ShutdownType type)
    {
        log.Info("Terminate: " + type);
        edgeCancellation.Cancel();
        connectivity?.Dispose();
        await Edge.StopAsync();
        await Adapters.StopAllAsync();
        await Routes.StopAsync();
        await UiConnections.StopAsync();
        await Bridge.ShutdownAsync();
        await Discovery.StopAsync();
        if (type == ShutdownType.Halt || type == ShutdownType.ExitAll)
            HaltRequest?.Invoke(this, EventArgs.Empty);
    }

    public Task ShutdownAsync(ShutdownType type) => Terminate(type);

    /// <summary>Tells the edge the phone's push token.</summary>
    public Task SendFirebaseToken(JObject token) => SendJsonAsync(token, ResourceStrings.Lookup(740));

    /// <summary>A push message from the cloud: it is handled like a message from the edge.</summary>
    public Task UpdateFirebaseData(JObject data) => Router.RouteAsync(ChannelRouter.ChannelType.UpperEdge, new Message(data));

    /// <summary>Sends a bare data object to the edge server under the given type.</summary>
    public Task SendJsonAsync(JObject json, string type) => SendToEdgeAsync(new Message(2, AndroidId, ServerId, type, json));

    /// <summary>The edge server to connect to; the flag asks for a fresh look-up.</summary>
    public Task<Uri> ResolveUriAsync(bool refresh, CancellationToken cancellationToken) => Task.FromResult(Config.CentralUri);

    Task SendToEdgeAsync(Message message) => Edge.IsStarted ? Edge.SendMessageAsync(message) : Task.CompletedTask;

    /// <summary>(Re)starts the edge session when a server is configured.</summary>
    async Task ConnectEdgeAsync()
    {
        await Edge.ApplyConfigAsync(Config);
        await Edge.StopAsync();
        if (Config.CentralUri != null)
            edgeTask = Edge.RunAsync(edgeCancellation.Token);
    }

    /// <summary>Tells the UI whether the edge session is up.</summary>
    Task ReportEdgeStatusAsync(bool isConnected) =>
        Router.RouteAsync(ChannelRouter.ChannelType.LanriLio, new EdgeConnectionStatusChangedEvent(AndroidId, isConnected) { Dst = ResourceStrings.Lookup(4976) });

    /// <summary>
    /// A session the server ended with a logout stays closed; any other close is reopened, once
    /// at each retry delay while the connect fails. The reopening runs apart from the closing
    /// session, which holds the edge's state lock while it reports the close.
    /// </summary>
    async Task EdgeClosedAsync(ClientClosedEventArgs e)
    {
        await ReportEdgeStatusAsync(false);
        if (e.Code != ReasonCode.Logout)
            TaskExtensions2.ObserveExceptions(Task.Run(ReconnectEdgeAsync), true);
    }

    async Task ReconnectEdgeAsync()
    {
        foreach (RetryDelay delay in new[] { RetryDelay.Immediate, RetryDelay.Short, RetryDelay.Long })
        {
            await Task.Delay((int)delay, edgeCancellation.Token);
            try
            {
                await Edge.RunAsync(edgeCancellation.Token);
                return;
            }
            catch (TransportException ex)
            {
                log.Warning("Edge reconnect failed: " + ex.Message);
            }
        }
    }

    bool IsFromUi(Message message) => message.Src != null && message.Src.StartsWith(ResourceStrings.Lookup(4976));

    /// <summary>Answers a message of a channel (the bridge itself, the relays) and routes the answer back.</summary>
    async Task AnswerAsync(ChannelRouter.ChannelType channel, Dictionary<string, (Func<Message, Request2> read, Func<Request2, Task<Response2>> answer, int responseId)> table, Message message)
    {
        if (!table.TryGetValue(message.Type, out var command))
            throw new InvalidOperationException("No handler for " + message.Type);
        Request2 request = command.read(message);
        Response2 response;
        try
        {
            response = await command.answer(request);
        }
        catch (LanriLioException e)
        {
            response = request.CreateResponse();
            response.Error = e.Error;
        }
        response.Type = ResourceStrings.Lookup(command.responseId);
        await Router.RouteAsync(channel, response);
    }

    /// <summary>
    /// Starts a relay session (named by the client) on the route of the map it names, to the relay
    /// given as its source host, reached with the bridge's certificate and token as the edge is.
    /// </summary>
    async Task<Response2> StartProxyAsync(Request2 request)
    {
        var command = (StartProxyCommand)request;
        await Routes.AddEndpointAsync(command.ClientId, new Uri(command.TargetHost), new Uri(command.SourceHost), Config.Pfx, Config.AccessToken);
        return request.CreateResponse();
    }

    async Task<Response2> StopProxyAsync(Request2 request)
    {
        await Routes.RemoveEndpointAsync(((StopProxyCommand)request).ClientId);
        // The stop answer is made from a message, not a command: the plain answer to the command.
        return new StopProxyResponse(new Response2(request));
    }

    /// <summary>Answers with the address a map relays (the camera).</summary>
    async Task<Response2> GetProxyMapAsync(Request2 request)
    {
        var command = (GetProxyMapCommand)request;
        ProxyInfo route = await Routes.GetRouteAsync(new Uri(command.MapId));
        return new GetProxyMapResponse(command) { MapData = route.SourceUri.ToString() };
    }

    /// <summary>A map from its id (the address relays are asked for) to the address it relays (the camera).</summary>
    async Task<Response2> AddProxyMapAsync(Request2 request)
    {
        var command = (AddProxyMapCommand)request;
        await Routes.AddRouteAsync(new Uri(command.MapId), new Uri(command.MapData));
        return request.CreateResponse();
    }

    async Task<Response2> RemoveProxyMapAsync(Request2 request)
    {
        await Routes.RemoveRouteAsync(new Uri(((RemoveProxyMapCommand)request).MapId));
        return request.CreateResponse();
    }

    Task<Response2> GetInfoAsync(Request2 request)
    {
        var response = new GetInfoResponse((GetInfoCommand)request)
        {
            Info = new ClientInfo { AppVersion = appVersion, BridgeId = Config.BridgeId, ProtocolVersion = ProtocolVersion },
        };
        return Task.FromResult<Response2>(response);
    }

    Task<Response2> SetPreferencesAsync(Request2 request)
    {
        preferences = ((SetPreferencesCommand)request).Preferences ?? new JObject();
        return Task.FromResult(request.CreateResponse());
    }

    /// <summary>
    /// Records a voter's minimum mode; the answer carries the mode now in force (the highest asked),
    /// whose timing profile the protocols read from the configuration they share.
    /// </summary>
    Task<Response2> SetMinModeAsync(Request2 request)
    {
        var command = (SetMinModeCommand)request;
        modeVotes[command.Voter] = command.Mode;
        Config.Profile = ProfileInForce();
        var response = new SetMinModeResponse(command) { Mode = Config.Profile.Mode };
        return Task.FromResult<Response2>(response);
    }

    /// <summary>The timing profile of the highest mode asked; standby while nobody asks.</summary>
    PowerState ProfileInForce()
    {
        switch (modeVotes.Values.DefaultIfEmpty(ModeProfileId.Standby).Max())
        {
            case ModeProfileId.Active: return new ActiveState();
            case ModeProfileId.Passive: return new PassiveState();
            default: return new StandbyState();
        }
    }

    Task<Response2> UiConnectionStatusChangeAsync(Request2 request)
    {
        if (!((UiConnectionStatusChangeCommand)request).IsConnected)
            UiHeartbeatMissed?.Invoke(this, EventArgs.Empty);
        return Task.FromResult(request.CreateResponse());
    }

    /// <summary>Answers first, then shuts down in the mode asked.</summary>
    Task<Response2> ShutdownAsync(Request2 request)
    {
        var command = (ShutdownCommand)request;
        TaskExtensions2.ObserveExceptions(Task.Run(() => Terminate(command.ShutdownMode)), true);
        return Task.FromResult(request.CreateResponse());
    }

    async Task<Response2> HintReconnectEdgeAsync(Request2 request)
    {
        await ConnectEdgeAsync();
        return request.CreateResponse();
    }

    /// <summary>Takes a new configuration and hands it to the protocols, discovery, the UI connections and the edge.</summary>
    async Task<Response2> ConfigureAsync(Request2 request)
    {
        var command = (ConfigureCommand)request;
        Config = command.Adapter.ToObject<Config>();
        ServerId = command.Src;
        Config.Profile = ProfileInForce();
        Logger.SetBridgeId(Config.BridgeId);
        await Bridge.ApplyConfigAsync(Config);
        await Discovery.ApplyConfigAsync(Config);
        await UiConnections.ApplyConfigAsync(Config);
        await ConnectEdgeAsync();
        return new ConfigureResponse(command) { IsFrozen = true };
    }

    async Task<Response2> LoginAsync(Request2 request)
    {
        var credentials = ((LoginCommand)request).Credentials;
        Config.AccessToken = credentials.AccessToken;
        Config.Username = credentials.Username;
        if (credentials.Url != null)
            Config.CentralUri = credentials.Url;
        await ConnectEdgeAsync();
        return request.CreateResponse();
    }

    async Task<Response2> LogoutAsync(Request2 request)
    {
        Config.AccessToken = null;
        await Edge.StopAsync();
        return request.CreateResponse();
    }
}
