/*
 * Connects the app to its message switch over one UISwitcher with two channels: a session-proxy
 * channel (target "cloud") and a local "bridge" channel. Outgoing requests get a numeric requestId
 * and park an AsyncRequestHolder in pendingReqs. OnEvent completes that holder when a reply
 * carrying the matching responseId arrives, and hands every other message to HandleEvent, which
 * dispatches on its "type" to DataModel actions, discovery receivers, broadcast messages and
 * registered mappers. Follow and unfollow calls keep the DataModel's listener registrations in
 * step with the follow messages sent, and undo the local change when the server rejects the
 * request. Connection attempts are serialized by connectionLock, and SendReceiveAsync opens the
 * session proxy lazily before each request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GalaSoft.MvvmLight;
using Nito.AsyncEx;
using Serilog;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Talratix.Message;
using Talratix.Cloud;
using System.Net.Http;
using System.Net.Sockets;

namespace Talratix
{
    /// <summary>
    /// Owns a single UISwitcher, created in the constructor and never replaced, so every send and
    /// every incoming event goes through that one connection object.
    /// </summary>
    class SwitcherClient : BaseObservable, IDisposable
    {
        /// <summary>
        /// Topic paths are lists of segments. The app and device activity-stream topics get the
        /// item's name appended as a final segment by the *ActivityStreamAsync helpers, which is
        /// why HandleActivityEvent matches the feed topic exactly but the stream topics by prefix.
        /// </summary>
        static public readonly List<string> ACTIVITY_FEED_TOPIC = new List<string> { "activity", "feed" };
        static public readonly List<string> APP_ACTIVITY_STREAM_TOPIC = new List<string> { "activity", "stream", "app" };
        static public readonly List<string> DEVICE_ACTIVITY_STREAM_TOPIC = new List<string> { "activity", "stream", "device" };
        /// <summary>
        /// Registered as a device listener topic once openDevice succeeds, so CloseDeviceAsync
        /// sends closeDevice only when removing this topic from the DataModel reports it was
        /// actually held.
        /// </summary>
        static public readonly List<string> OpenDeviceTopic = new List<string> { "openDevice" };
        /// <summary>
        /// Plays the same role for apps as OpenDeviceTopic: added by OpenAppAsync after a
        /// successful reply and checked by CloseAppAsync before closeApp is sent.
        /// </summary>
        static public readonly List<string> OpenAppTopic = new List<string> { "openApp" };
        /// <summary>
        /// Single topic path used by FollowDeviceDebugAsync and UnfollowDeviceDebugAsync, wrapped
        /// in a one-element topic list.
        /// </summary>
        static public readonly List<string> DEVICE_DEBUG_TOPIC = new List<string> { "systemPanel", "pVar", "$system", "debug" };

        public UISwitcher Connection { get; private set; }

        /// <summary>
        /// When set, SendReceiveAsync and SendAsync throw TaskCanceledException before connecting
        /// or sending; requests already waiting in pendingReqs are not touched by it.
        /// </summary>
        public bool CancelAll { get; set; }

        /// <summary>
        /// The three delegates are kept only to build Connection in the constructor; UISwitcher
        /// uses them to open the session proxy and bridge connections.
        /// </summary>
        readonly UISwitcher.CreateConnectionFn createSessionProxyConnectionAsync;
        readonly UISwitcher.HintReconnectEdgeFn hintReconnectEdgeAsync;
        readonly GetBridgeConnectionFn createBridgeConnection;
        readonly List<List<string>> SessionTopics = new List<List<string>>
        {
            new List<string> {"session"},
            new List<string> {"bridge"}
        };

        /// <summary>
        /// A plain List with no locking; every notifier iterates a ToArray snapshot, so a receiver
        /// may add or remove receivers from inside a callback without breaking the loop.
        /// </summary>
        List<IDiscoveryReceiver> discoveryReceivers = new List<IDiscoveryReceiver>();

        /// <summary>
        /// Held across each whole connect attempt, so two concurrent callers never open the same
        /// channel twice: the second one waits, then sees the channel already connected and returns
        /// true.
        /// </summary>
        private readonly AsyncLock connectionLock = new AsyncLock();
        /// <summary>
        /// Maps a requestId string to the holder awaiting its reply. Whichever of OnEvent (reply),
        /// SendReceiveAsync (send failure) or Disconnect (cancel) removes the entry first is the
        /// one that completes that holder.
        /// </summary>
        private readonly ConcurrentDictionary<string, AsyncRequestHolder> pendingReqs = new ConcurrentDictionary<string, AsyncRequestHolder>();
        /// <summary>
        /// Advanced only through Interlocked in AllocReqId, so ids stay distinct across threads;
        /// the first id handed out is "0".
        /// </summary>
        long nextReqId = 0;

        static public Talratix.SwaggerV2.Client.IErrorInjector ErrorInjector { get; set; }

        /// <summary>
        /// Reply timeout handed to every AsyncRequestHolder: 30000 ms, that is 30 seconds per
        /// request.
        /// </summary>
        static readonly int MSG_TIMEOUT_MS = 30000;

        /// <summary>
        /// Turned into the "follow" or "unfollow" type string by SendFollowAsync.
        /// </summary>
        enum FollowAction {
            FOLLOW,
            UNFOLLOW,
        };

        /// <summary>
        /// Mappers keyed by their DAppAddress; Register refuses duplicates, and
        /// HandleSwitcherMessage delivers to the first mapper whose address matches.
        /// </summary>
        private List<Model.Mapper> DestinationMappers { get; } = new List<Model.Mapper>();

        /// <summary>
        /// Subscribes OnEvent, which then becomes the single entry point for every message the
        /// connection delivers, both replies and unsolicited events.
        /// </summary>
        public SwitcherClient(UISwitcher.CreateConnectionFn createFn, UISwitcher.HintReconnectEdgeFn hintEdgeFn, GetBridgeConnectionFn createBridgeFn)
        {
            createSessionProxyConnectionAsync = createFn;
            hintReconnectEdgeAsync = hintEdgeFn;
            createBridgeConnection = createBridgeFn;

            Connection = new UISwitcher(createSessionProxyConnectionAsync, hintReconnectEdgeAsync, createBridgeConnection);

            Connection.EventReceived += OnEvent;
        }

        /// <summary>
        /// Hook checked first by HandleEvent; returning true would end handling before any default
        /// processing. Here it returns false, so every event falls through to the shared handling.
        /// </summary>
        internal bool HandleEventPlatformImpl(string sender, AsyncConnectionEventEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Bridge-internal status messages are answered here directly; everything else is parsed as
        /// an EventMessage and dispatched by type. Any exception is logged and swallowed, so one
        /// malformed message cannot stop later events from being handled.
        /// </summary>
        internal void HandleEvent(string sender, AsyncConnectionEventEventArgs e)
        {
            try
            {
                if (HandleEventPlatformImpl(sender, e))
                {
                    return;
                }

                // Bridge messages come wrapped as {"data": {...}}; if "data" is missing or not an
                // object, the cast or the "type" read throws and the message is only logged.
                if (sender == "bridge")
                {
                    JObject wrapper = JObject.Parse(e.Msg);
                    JObject msg = (JObject)wrapper["data"];
                    string msgType = (string)msg["type"];

                    switch (msgType)
                    {
                        case "pseudoConnect":
                            Connection.InvokeBridgeConnected();
                            return;
                        case "pseudoDisconnect":
                            Connection.InvokeBridgeConnected();
                            return;
                        // Only logged; a missing or null "connected" field is reported as false.
                        case "edgeConnectionStatusChangedEvent":
                            bool edgeConnected = msg.Value<bool?>("connected") ?? false;
                            Log.Debug($"LocalBridge: Local edge connection status changed, edge connected={edgeConnected}");
                            return;
                        case "uiConnectionStatusChangeResponse":
                            // Nop
                            return;
                        // Bridge messages of any other type are not dropped: they fall through to
                        // the generic EventMessage dispatch below, exactly like session-proxy
                        // events.
                        default:
                            break;
                    }
                }

                EventMessage parsed = Util.DeserializeObject<EventMessage>(e.Msg);
                HandleEventMessage(sender, parsed);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
        }

        /// <summary>
        /// Under the lock, returns true at once if the bridge is already up. Otherwise it connects,
        /// starts observing on success or tears down the half-open bridge connection on failure,
        /// and then raises the bridge-connected notification in both outcomes, though not on the
        /// early return.
        /// </summary>
        public async Task<bool> ConnectBridgeAsync()
        {
            using (await connectionLock.LockAsync())
            {
                if (Connection.IsBridgeConnected)
                {
                    return true;
                }

                bool connected = await Connection.ConnectBridgeAsync();

                if (connected)
                {
                    Connection.StartObserving();
                }
                else
                {
                    Connection.DisconnectAndDisposeBridgeConnection();
                }

                Connection.InvokeBridgeConnected();

                return connected;
            }
        }
        
        /// <summary>
        /// Same pattern as ConnectBridgeAsync but with no notification raised. SendReceiveAsync
        /// calls it before every request, so once the channel is up each call costs only taking the
        /// lock and checking the flag.
        /// </summary>
        public async Task<bool> ConnectSessionProxyAsync()
        {
            using (await connectionLock.LockAsync())
            {
                if (Connection.IsSessionProxyConnected)
                {
                    return true;
                }

                bool connected = await Connection.ConnectSessionProxyAsync();

                if (connected)
                {
                    Connection.StartObserving();
                }
                else
                {
                    Connection.DisconnectAndDisposeSessionProxy();
                }

                return connected;
            }
        }

        /// <summary>
        /// Routes replies versus events. For example, a request sent with requestId "7" is answered
        /// by a message whose data carries responseId "7": the holder is removed, then failed with
        /// the whole wrapper if data has an "error" object, or completed with the data object
        /// otherwise. A reply whose holder is already gone (removed by Disconnect or after a send
        /// failure) is only logged.
        /// </summary>
        void OnEvent(string sender, AsyncConnectionEventEventArgs e)
        {
            try
            {
                JObject wrapper = JObject.Parse(e.Msg);
                JObject msg = (JObject)wrapper["data"];

                string reqId = (string)msg["responseId"];

                if (reqId != null)
                {
                    if (pendingReqs.TryRemove(reqId, out AsyncRequestHolder holder))
                    {
                        if ((JObject)msg["error"] != null)
                            holder.SetError(wrapper);
                        else
                            holder.SetResult(msg);
                    }
                    else
                    {
                        Log.Error("No request pending for responseId: " + reqId);
                    }
                }
                else
                {
                    // Messages without a responseId are unsolicited events; HandleEvent parses
                    // e.Msg again on its own.
                    HandleEvent(sender, e);
                }
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
            }
        }

        /// <summary>
        /// Guard that makes a nested Disconnect call, made while a teardown is running, return
        /// immediately; it is reset once DisposeConnection returns.
        /// </summary>
        bool disconnecting;
        public void Disconnect()
        {
            if (disconnecting)
            {
                return;
            }
            else
            {
                disconnecting = true;
            }

            // Holders are drained out of pendingReqs before any of them is cancelled. Replies that
            // arrive during teardown therefore find no entry and are only logged by OnEvent,
            // instead of racing the cancellation.
            var holders = new List<AsyncRequestHolder>();
            foreach (var reqId in pendingReqs.Keys)
            {
                if (pendingReqs.TryRemove(reqId, out AsyncRequestHolder h))
                {
                    holders.Add(h);
                }
            }

            foreach (var h in holders)
            {
                h.Cancel();
            }

            // Tears down both channels on the same Connection object; Connection is not replaced,
            // and the next SendReceiveAsync goes through ConnectSessionProxyAsync again.
            DisposeConnection();

            disconnecting = false;
        }

        void DisposeConnection()
        {
            Connection.DisconnectAndDispose();
        }

        /// <summary>
        /// Drops only the bridge channel and leaves the session proxy and pendingReqs as they are.
        /// </summary>
        public void DisconnectAndDisposeBridge()
        {
            Connection.DisconnectAndDisposeBridgeConnection();
        }

        /// <summary>
        /// Drops only the session-proxy channel; pending requests are not cancelled here, unlike in
        /// Disconnect.
        /// </summary>
        public void DisconnectAndDisposeSessionProxy()
        {
            Connection.DisconnectAndDisposeSessionProxy();
        }

        /// <summary>
        /// The public bridge calls catch every exception and return it inside BridgeResult, or null
        /// for GetLanriLioInfoAsync, so callers never see a throw.
        /// </summary>
        public async Task<BridgeResult<JObject>> StartLocalConnectionAsync(long sessionId, CancellationToken ctoken)
        {
            try
            {
                // The reply's data object is passed back unchanged inside the result; the session
                // id travels as a JSON number in the command.
                return new BridgeResult<JObject>(await ReqStartLocalConnectionAsync(sessionId, ctoken));
            }
            catch (Exception ex)
            {
                Log.Error($"ReqStartLocalConnectionAsync failed. Ex: {ex}");
                return new BridgeResult<JObject>(ex);
            }
        }

        public async Task<LanriLioInfo> GetLanriLioInfoAsync(CancellationToken ctoken)
        {
            try
            {
                return await ReqGetLanriLioInfoAsync(ctoken);
            }
            catch (Exception ex)
            {
                Log.Error($"ReqGetBridgeInfoAsync failed. Ex: {ex}");
                return null;
            }
        }

        /// <summary>
        /// Only success or failure comes back; the reply payload is discarded. ReqLoginAsync also
        /// writes "centralUri" into the caller's bridgeData object.
        /// </summary>
        public async Task<BridgeResult<bool>> LoginAsync(JObject bridgeData, CancellationToken ctoken)
        {
            try
            {
                await ReqLoginAsync(bridgeData, ctoken);
                return new BridgeResult<bool>(true);
            }
            catch (Exception ex)
            {
                Log.Error($"ReqLoginAsync failed. Ex: {ex}");
                return new BridgeResult<bool>(ex);
            }
        }

        public async Task<BridgeResult<JObject>> LogoutAsync(CancellationToken ctoken)
        {
            try
            {
                return new BridgeResult<JObject>(await ReqLogoutAsync(ctoken));
            }
            catch (Exception ex)
            {
                Log.Error($"ReqLogoutAsync failed. Ex: {ex}");
                return new BridgeResult<JObject>(ex);
            }
        }

        public async Task<BridgeResult<JObject>> HintReconnectEdgeAsync(CancellationToken ctoken)
        {
            try
            {
                return new BridgeResult<JObject>(await ReqHintReconnectEdgeAsync(ctoken));
            }
            catch (Exception ex)
            {
                Log.Error($"HintReconnectEdgeAsync failed. Ex: {ex}");
                return new BridgeResult<JObject>(ex);
            }
        }

        /// <summary>
        /// Fire-and-forget: it goes through SendAsync, so no holder is registered and the task
        /// completes once the message is sent, not when the bridge acts on it. crash=true sends
        /// "crash", otherwise "exit".
        /// </summary>
        public async Task ShutdownBridgeAsync(bool crash = false)
        {
            var data = CreateData("shutdownCommand");
            data["shutdownType"] = crash ? "crash" : "exit";
            await SendBridgeMsgAsync(data);
        }

        /// <summary>
        /// Same one-way send as ShutdownBridgeAsync, with shutdown type "hardReset".
        /// </summary>
        public async Task RestartBridgeAsync()
        {
            var data = CreateData("shutdownCommand");
            data["shutdownType"] = "hardReset";
            await SendBridgeMsgAsync(data);
        }

        /// <summary>
        /// Builds the inner command body {"type": cmdName}; callers add their own fields before
        /// BridgeUtil.CreateMessage wraps it for the bridge.
        /// </summary>
        JObject CreateData(string cmdName)
        {
            var data = new JObject
            {
                ["type"] = new JValue(cmdName)
            };

            return data;
        }

        /// <summary>
        /// Even with target "bridge", SendReceiveAsync makes sure the session proxy is connected
        /// first, and the reply comes back through the same responseId matching as cloud requests.
        /// </summary>
        Task<JObject> SendReceiveBridgeMsgAsync(JObject data, CancellationToken ctoken)
        {
            var msg = BridgeUtil.CreateMessage(data);
            return SendReceiveAsync(msg, "bridge", ctoken);
        }

        /// <summary>
        /// No reply is awaited, but SendAsync still stamps a requestId into the message's data.
        /// </summary>
        Task SendBridgeMsgAsync(JObject data)
        {
            var msg = BridgeUtil.CreateMessage(data);
            return SendAsync(msg, "bridge");
        }

        async Task<JObject> ReqStartLocalConnectionAsync(long sessionId, CancellationToken ctoken)
        {
            var data = CreateData("startLocalConnectionCommand");
            data["sessionId"] = sessionId;

            return await SendReceiveBridgeMsgAsync(data, ctoken);
        }

        async Task<LanriLioInfo> ReqGetLanriLioInfoAsync(CancellationToken ctoken)
        {
            var data = CreateData("getInfoCommand");
            var response = await SendReceiveBridgeMsgAsync(data, ctoken);
            // The reply must carry an "info" object. If it does not, this throws, and
            // GetLanriLioInfoAsync turns that into null.
            return response["info"].ToObject<LanriLioInfo>();
        }

        /// <summary>
        /// Uses the Uri's OriginalString, so the central address is sent exactly as it was given,
        /// and the caller's object is modified in place before being nested as "provisionInfo".
        /// </summary>
        async Task<JObject> ReqLoginAsync(JObject bridge, CancellationToken ctoken)
        {
            bridge["centralUri"] = new JValue(AppContext.LocalDataModel.Session.CentralUri.OriginalString);

            var data = CreateData("loginCommand");
            data["provisionInfo"] = bridge;

            return await SendReceiveBridgeMsgAsync(data, ctoken);
        }

        async Task<JObject> ReqLogoutAsync(CancellationToken ctoken)
        {
            var data = CreateData("logoutCommand");

            return await SendReceiveBridgeMsgAsync(data, ctoken);
        }

        async Task<JObject> ReqHintReconnectEdgeAsync(CancellationToken ctoken)
        {
            var data = CreateData("hintReconnectEdgeCommand");

            return await SendReceiveBridgeMsgAsync(data, ctoken);
        }
        
        /// <summary>
        /// Stores the pVar values together with the message's connectionId first, then passes the
        /// same message to the mappers through HandleSwitcherMessage. A missing "pVarValues" or
        /// "connectionId" makes a cast throw, which HandleEvent logs.
        /// </summary>
        void HandleDevicePVarMessage(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            m.ActionUpdateDevicePvars(msg.src, (JArray)msg.data["pVarValues"], (long)msg.data["connectionId"]);

            HandleSwitcherMessage(msg);
        }

        /// <summary>
        /// Lists every readable pVar as a [serviceKey, pVarKey] pair. For example, service "audio"
        /// holding pVars "vol" with access "rw" and "reset" with access "w" yields
        /// [["audio","vol"]], because only access strings containing "r" are kept.
        /// </summary>
        JArray GenPvars(Model.BaseSoftPanelDef softPanelDef)
        {
            JArray pvars = new JArray();
            foreach (KeyValuePair<string, Model.BaseServiceDef> serv in softPanelDef.services)
            {
                foreach (KeyValuePair<string, Model.VariableDef> pVarDef in serv.Value.Pvars)
                {
                    // Is the Pvar readable?
                    if (((Model.PVar)serv.Value.Pvars[pVarDef.Key].TypeDecorator).access.Contains("r"))
                    {
                        pvars.Add(new JArray() { serv.Key, pVarDef.Key });
                    }
                }
            }
            return pvars;
        }

        [LeafCall]
        public async Task<JObject> StartDiscoveryAsync(IEnumerable<string> protocols, string softDevice, string softDeviceVer, bool withDebugEvents, JObject config, string bridgeName, CancellationToken ctoken)
        {
            var msg = new JObject();
            // With no bridge name the request goes to the session's dalvadex. A soft device,
            // which needs both the name and the version, takes priority over the protocols list.
            msg["dst"] = string.IsNullOrEmpty(bridgeName) ? $"dalvadex.{AppContext.LocalDataModel.Session.Id}" : bridgeName;

            // The inner command body; "bridge" is added only when a bridge name was given,
            // matching the dst choice above.
            var data = new JObject();
            data["type"] = "startDiscovery";

            if (!string.IsNullOrEmpty(bridgeName))
            {
                data["bridge"] = bridgeName;
            }

            data["withDebugEvents"] = new JValue(withDebugEvents);

            if (softDevice != null && softDeviceVer != null)
            {
                data["softDevice"] = new JValue(softDevice);
                data["softDeviceVer"] = new JValue(softDeviceVer);
            }
            else if (protocols != null)
            {
                data["protocols"] = new JArray(protocols);
            }

            // A non-null config is nested under "softPanel" inside "config", so {"a":1} is sent as
            // {"softPanel":{"a":1}}.
            if (config != null)
            {
                var c = new JObject();
                c["softPanel"] = config;
                data["config"] = c;
            }

            msg["data"] = data;

            var response = await SendReceiveAsync(msg, "cloud", ctoken);
            // Only the reply's "response" member is returned; when that member is absent, the cast
            // yields null.
            return (JObject)response["response"];
        }

        /// <summary>
        /// Always addressed to the session's dalvadex, never to a bridge, and returns the whole
        /// reply data object rather than its "response" member.
        /// </summary>
        [LeafCall]
        public Task<JObject> StopDiscoveryAsync(CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = $"dalvadex.{AppContext.LocalDataModel.Session.Id}";

            var data = new JObject();
            data["type"] = "stopDiscovery";

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// The bridge name serves both as the envelope's dst and as data.bridge; the protocol and
        /// controller ids pick what the bridge reports on. The same addressing is used by each
        /// bridge command down to GenerateDeviceDefAsync.
        /// </summary>
        [LeafCall]
        public async Task<JObject> StartReportControllerDevicesAsync(string bridgeName, string protocolId, string controllerId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;
            var data = new JObject();
            data["type"] = "startReportControllerDevices";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;
            data["controllerId"] = controllerId;
            msg["data"] = data;

            return await SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Mirrors StartReportControllerDevicesAsync with the stop type; the same three ids must be
        /// passed to address the same report.
        /// </summary>
        [LeafCall]
        public Task<JObject> StopReportControllerDevicesAsync(string bridgeName, string protocolId, string controllerId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;
            var data = new JObject();
            data["type"] = "stopReportControllerDevices";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;
            data["controllerId"] = controllerId;
            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// The caller's config object is embedded as given; the whole reply data is returned.
        /// </summary>
        [LeafCall]
        public async Task<JObject> ConfigureProtocolAsync(string bridgeName, string protocolId, JObject config, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "configureProtocol";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;
            data["config"] = config;

            msg["data"] = data;

            return await SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Carries no config, only the bridge and protocol ids.
        /// </summary>
        [LeafCall]
        public Task<JObject> UnconfigureProtocolAsync(string bridgeName, string protocolId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "unconfigureProtocol";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Asks the bridge about all its protocols; no protocol id is sent.
        /// </summary>
        [LeafCall]
        public async Task<JObject> GetProtocolInfo(string bridgeName, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "getProtocolInfo";
            data["bridge"] = bridgeName;

            msg["data"] = data;

            return await SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Pairing is scoped to one protocol on one bridge; StopPairingAsync takes the same pair of
        /// ids.
        /// </summary>
        [LeafCall]
        public Task<JObject> StartPairingAsync(string bridgeName, string protocolId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "startPairing";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        [LeafCall]
        public Task<JObject> StopPairingAsync(string bridgeName, string protocolId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "stopPairing";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Same shape as the pairing pair, with the unpairing types.
        /// </summary>
        [LeafCall]
        public Task<JObject> StartUnpairingAsync(string bridgeName, string protocolId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "startUnpairing";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        [LeafCall]
        public Task<JObject> StopUnpairingAsync(string bridgeName, string protocolId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "stopUnpairing";
            data["bridge"] = bridgeName;
            data["protocolId"] = protocolId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// The device is identified by the caller's hwId object, embedded as given rather than by a
        /// protocol id.
        /// </summary>
        [LeafCall]
        public Task<JObject> UnpairDeviceAsync(string bridgeName, JObject hwId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "unpairDevice";
            data["bridge"] = bridgeName;
            data["hwId"] = hwId;

            msg["data"] = data;

            return SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// Unlike the other bridge commands, it returns only the reply's "response" member, or null
        /// when that member is absent.
        /// </summary>
        [LeafCall]
        public async Task<JObject> GenerateDeviceDefAsync(string bridgeName, JObject hwId, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = bridgeName;

            var data = new JObject();
            data["type"] = "generateSoftDevice";
            data["bridge"] = bridgeName;
            data["hwId"] = hwId;

            msg["data"] = data;

            var response = await SendReceiveAsync(msg, "cloud", ctoken);
            return (JObject)response["response"];
        }

        void DumpTopics(string deviceId, string title, IList<List<string>> topics)
        {
        }

        /// <summary>
        /// A null or empty topic list returns true without touching the model or the server. All
        /// given topics are sent, whatever ActionAddAppListener reports. Only
        /// AsyncMessageHandlerErrorException undoes the local registration; any other exception
        /// propagates with the listener still registered.
        /// </summary>
        internal async Task<object> FollowAppAsync(DataModel model, string appName, string ownerName, List<List<string>> topics, CancellationToken ctoken)
        {
            // Right order is sub first, then action
            if (topics == null || topics.Count == 0)
            {
                return true;
            }

            model.ActionAddAppListener(appName, ownerName, topics);

            try
            {
                await SendFollowAsync(appName, ownerName, FollowAction.FOLLOW, topics, ctoken);
            }
            catch (AsyncMessageHandlerErrorException e)
            {
                // Remove it from our view, I guess?
                AppContext.DataModel.ActionRemoveAppListener(appName, ownerName, topics, false);
                throw e;
            }

            return true;
        }

        /// <summary>
        /// ActionRemoveAppListener returns the topics that should be unfollowed. A message goes out
        /// when that list is non-empty and silent is false, or when force is true; but with force
        /// and an empty list, SendFollowAsync returns before sending. On a rejected request, the
        /// full requested topic list is re-registered, not only the removed part.
        /// </summary>
        internal async Task<object> UnfollowAppAsync(DataModel model, string appName, string ownerName, List<List<string>> topics, CancellationToken ctoken, bool force, bool silent)
        {
            // Right order is sub first, then action
            if (topics == null || topics.Count == 0)
            {
                return true;
            }

            var unfollow = model.ActionRemoveAppListener(appName, ownerName, topics, force);
            if ((((silent == false) && unfollow.Count > 0)) || force)
            {
                try
                {
                    await SendFollowAsync(appName, ownerName, FollowAction.UNFOLLOW, unfollow, ctoken);
                }
                catch (AsyncMessageHandlerErrorException e)
                {
                    // Remove it from our view, I guess?
                    model.ActionAddAppListener(appName, ownerName, topics);
                    throw e;
                }
            }
            else
            {
                // Reached when silent is set without force, or when the model removed nothing;
                // only the requested topics are logged.
                Log.Information("There were no topics unfollowed: " + GetString(topics));
            }

            return true;
        }

        /// <summary>
        /// Joins each topic's segments with trailing dots and ends each topic with a comma; for
        /// example, [["activity","feed"],["x"]] gives "activity.feed.,x.,".
        /// </summary>
        private string GetString(List<List<string>> topics)
        {
            string t = "";
            foreach (var j in topics)
            {
                foreach (var k in j)
                {
                    t += k + ".";
                }
                t += ",";
            }

            return t;
        }

        /// <summary>
        /// Addressed to the app or device name, with dstOwnerName only when an owner is given. A
        /// null topic list sends the follow type with no "topics" field, while an empty list
        /// returns without sending anything. The reply is awaited only so that failures reach the
        /// caller; its content is ignored.
        /// </summary>
        [LeafCall]
        async Task SendFollowAsync(string name, string ownerName, FollowAction action, IList<List<string>> topics, CancellationToken ctoken)
        {
            var msg = new JObject();
            msg["dst"] = name;
            if (ownerName != null)
            {
                msg["dstOwnerName"] = ownerName;
            }

            var data = new JObject();
            string actType = null;
            switch (action)
            {
                case FollowAction.FOLLOW:
                    actType = "follow";
                    break;
                case FollowAction.UNFOLLOW:
                    actType = "unfollow";
                    break;
            }
            data["type"] = actType;

            // Handle empty commands
            if (topics != null)
            {
                if (topics.Count == 0)
                {
                    return;
                }
                var topcsArr = new JArray();
                foreach (var topicArr in topics)
                {
                    topcsArr.Add(new JArray(topicArr));
                }
                data["topics"] = topcsArr;
            }

            msg["data"] = data;

            await SendReceiveAsync(msg, "cloud", ctoken);
        }

        /// <summary>
        /// forceLock true sends params {"forceLock":"exclusive"}, false sends "shared", and null
        /// omits params. The open topic is recorded in the DataModel only after the reply succeeds,
        /// so a failed open leaves no listener behind.
        /// </summary>
        [LeafCall]
        public async Task<bool> OpenDeviceAsync(string deviceName, string ownerName, bool? forceLock, CancellationToken ctoken)
        {
            var dataNode = new JObject { ["type"] = "openDevice" };
            if (forceLock.HasValue)
            {
                dataNode["params"] = new JObject { ["forceLock"] = forceLock.Value ? "exclusive" : "shared" };
            }

            var msg = new JObject { ["dst"] = deviceName, ["dstOwnerName"] = ownerName, ["data"] = dataNode };
            await SendReceiveAsync(msg, "cloud", ctoken);

            AppContext.DataModel.ActionAddDeviceListener(deviceName, ownerName, new List<List<string>> { OpenDeviceTopic });

            return true;
        }

        /// <summary>
        /// The local open topic is removed first, and closeDevice is sent only if the model reports
        /// it as actually removed; otherwise nothing goes out. It returns true either way.
        /// </summary>
        [LeafCall]
        public async Task<bool> CloseDeviceAsync(string deviceName, string ownerName, CancellationToken ctoken)
        {
            var unopened = AppContext.DataModel.ActionRemoveDeviceListener(deviceName, ownerName, new List<List<string>> { OpenDeviceTopic }, false);
            if (unopened.Count > 0)
            {
                var dataNode = new JObject { ["type"] = "closeDevice" };
                var msg = new JObject { ["dst"] = deviceName, ["dstOwnerName"] = ownerName, ["data"] = dataNode };
                await SendReceiveAsync(msg, "cloud", ctoken);
            }

            return true;
        }

        /// <summary>
        /// "params" is always sent, holding "connectDevices" only when a value was given; the open
        /// topic is recorded after a successful reply.
        /// </summary>
        [LeafCall]
        public async Task<bool> OpenAppAsync(string appName, string ownerName, bool? connectDevices, CancellationToken ctoken)
        {
            var data = new JObject();
            if (connectDevices != null)
            {
                data["connectDevices"] = (bool)connectDevices;
            }

            var msg = new JObject { ["dst"] = appName, ["dstOwnerName"] = ownerName, ["data"] = new JObject { ["type"] = "openApp", ["params"] = data } };
            await SendReceiveAsync(msg, "cloud", ctoken);

            AppContext.DataModel.ActionAddAppListener(appName, ownerName, new List<List<string>> { OpenAppTopic });

            return true;
        }

        /// <summary>
        /// Sends closeApp only when the model reports OpenAppTopic was actually removed, mirroring
        /// CloseDeviceAsync.
        /// </summary>
        [LeafCall]
        public async Task<bool> CloseAppAsync(string appName, string ownerName, CancellationToken ctoken)
        {
            var unopenAppTopic = AppContext.DataModel.ActionRemoveAppListener(appName, ownerName, new List<List<string>> { OpenAppTopic }, false);
            if (unopenAppTopic.Count > 0)
            {
                var msg = new JObject { ["dst"] = appName, ["dstOwnerName"] = ownerName, ["data"] = new JObject { ["type"] = "closeApp" } };
                await SendReceiveAsync(msg, "cloud", ctoken);
            }

            return true;
        }

        /// <summary>
        /// Sends a single pair [[appVar, value]] to the app address; no owner name is included, so
        /// appAddr alone must identify the app.
        /// </summary>
        [LeafCall]
        public async Task<object> SetAppVarAsync(string appAddr, string appVar, object value, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = appAddr,
                ["data"] = new JObject
                {
                    ["type"] = "setAppVarsCommand",
                    ["appVarValues"] = new JArray { new JArray { appVar, value } },
                }
            };

            await SendReceiveAsync(msg, "cloud", ctoken);

            return true;
        }

        [LeafCall]
        public async Task<object> ResetAppVarsAsync(string appName, string ownerName, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = appName,
                ["dstOwnerName"] = ownerName,
                ["data"] = new JObject
                {
                    ["type"] = "resetAppVars",
                }
            };

            await SendReceiveAsync(msg, "cloud", ctoken);

            return true;
        }

        /// <summary>
        /// "params" is always present, possibly as an empty object; each option is added only when
        /// set, and forceLock only when it is a non-empty string.
        /// </summary>
        [LeafCall]
        public async Task<object> StartAppAsync(string appName, string ownerName, string forceLockType, bool? forceStart, int? timeout, CancellationToken ctoken)
        {
            var jParams = new JObject();
            if (!string.IsNullOrEmpty(forceLockType)) jParams["forceLock"] = forceLockType;
            if (forceStart.HasValue) jParams["forceStart"] = forceStart.Value;
            if (timeout.HasValue) jParams["timeout"] = timeout.Value;

            var msg = new JObject
            {
                ["dst"] = appName,
                ["dstOwnerName"] = ownerName,
                ["data"] = new JObject
                {
                    ["type"] = "startApp",
                    ["params"] = jParams,
                },
            };

            await SendReceiveAsync(msg, "cloud", ctoken);

            return true;
        }

        [LeafCall]
        public async Task<object> StopAppAsync(string appName, string ownerName, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = appName,
                ["dstOwnerName"] = ownerName,
                ["data"] = new JObject
                {
                    ["type"] = "stopApp",
                },
            };

            await SendReceiveAsync(msg, "cloud", ctoken);

            return true;
        }

        public async Task FollowDeviceDebugAsync(string deviceName, string ownerName, CancellationToken ctoken)
        {
            var usedDbg = new List<List<string>> { DEVICE_DEBUG_TOPIC };
            await FollowDeviceAsync(deviceName, ownerName, usedDbg, ctoken);
        }

        /// <summary>
        /// Only the topics that the model reports as newly added are sent, so following topics that
        /// are already held sends nothing. On a rejected request the full requested list is removed
        /// again.
        /// </summary>
        async Task FollowDeviceAsync(string deviceName, string ownerName, List<List<string>> topics, CancellationToken ctoken)
        {
            var newFollowTopics = AppContext.DataModel.ActionAddDeviceListener(deviceName, ownerName, topics);
            if (newFollowTopics.Count > 0)
            {
                try
                {
                    await SendFollowAsync(deviceName, ownerName, FollowAction.FOLLOW, newFollowTopics, ctoken);
                }
                catch (AsyncMessageHandlerErrorException e)
                {
                    AppContext.DataModel.ActionRemoveDeviceListener(deviceName, ownerName, topics, false);
                    throw e;
                }
            }
        }

        public async Task UnfollowDeviceDebugAsync(string deviceName, string ownerName, CancellationToken ctoken, bool silent)
        {
            var usedDbg = new List<List<string>> { DEVICE_DEBUG_TOPIC };
            await UnfollowDeviceAsync(deviceName, ownerName, usedDbg, ctoken, silent);
        }

        /// <summary>
        /// silent=true drops the local registration without telling the server. There is no force
        /// option here, so a model that removes nothing means no message is sent.
        /// </summary>
        async Task UnfollowDeviceAsync(string deviceName, string ownerName, List<List<string>> topics, CancellationToken ctoken, bool silent = false)
        {
            var unfollowTopics = AppContext.DataModel.ActionRemoveDeviceListener(deviceName, ownerName, topics, false);
            if (unfollowTopics.Count > 0 && !silent)
            {
                try
                {
                    await SendFollowAsync(deviceName, ownerName, FollowAction.UNFOLLOW, unfollowTopics, ctoken);
                }
                catch (AsyncMessageHandlerErrorException e)
                {
                    AppContext.DataModel.ActionAddDeviceListener(deviceName, ownerName, topics);
                    throw e;
                }
            }
        }

        /// <summary>
        /// The topic is a copy of APP_ACTIVITY_STREAM_TOPIC with the name appended, so the shared
        /// static list is not changed; for example, name "kitchen" gives
        /// ["activity","stream","app","kitchen"], and a null name appends "".
        /// </summary>
        internal async Task<object> FollowAppActivityStreamAsync(DataModel model, string name, string ownerName, CancellationToken ctoken)
        {
            await FollowAppAsync(model, name, ownerName, new List<List<string>> {
                new List<string>(APP_ACTIVITY_STREAM_TOPIC) { name ?? "" }
            }, ctoken);

            return true;
        }

        /// <summary>
        /// Same construction using the device stream prefix; the model argument is not passed on,
        /// because FollowDeviceAsync uses AppContext.DataModel.
        /// </summary>
        internal async Task<object> FollowDeviceActivityStreamAsync(DataModel model, string name, string ownerName, CancellationToken ctoken)
        {
            await FollowDeviceAsync(name, ownerName, new List<List<string>> {
                new List<string>(DEVICE_ACTIVITY_STREAM_TOPIC) { name ?? "" }
            }, ctoken);

            return true;
        }

        /// <summary>
        /// Passes force before silent, matching the parameter order of UnfollowAppAsync; both flags
        /// behave as described there.
        /// </summary>
        internal async Task<object> UnfollowAppActivityStreamAsync(DataModel model, string name, string ownerName, CancellationToken ctoken, bool silent, bool force = false)
        {
            await UnfollowAppAsync(model, name, ownerName, new List<List<string>> {
                new List<string>(APP_ACTIVITY_STREAM_TOPIC) { name ?? "" }
            }, ctoken, force, silent);

            return true;
        }

        internal async Task<object> UnfollowDeviceActivityStreamAsync(DataModel model, string name, string ownerName, CancellationToken ctoken, bool silent)
        {
            await UnfollowDeviceAsync(name, ownerName, new List<List<string>> {
                new List<string>(DEVICE_ACTIVITY_STREAM_TOPIC) { name ?? "" }
            }, ctoken, silent);

            return true;
        }

        /// <summary>
        /// Sends the public URL and returns the reply's "privateURL" as a string, or null when the
        /// reply lacks it.
        /// </summary>
        internal async Task<string> GetProxyMap(string publicUrl, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = "",
                ["data"] = new JObject
                {
                    ["type"] = "getProxyMapCommand",
                    ["publicURL"] = publicUrl,
                }
            };

            var response = await SendReceiveAsync(msg, "cloud", ctoken);
            return (string)response["privateURL"];
        }

        /// <summary>
        /// Tears down the connection but, unlike Disconnect, leaves the holders in pendingReqs for
        /// their own timeout or cancellation to complete.
        /// </summary>
        public void Dispose()
        {
            DisposeConnection();
        }

        /// <summary>
        /// The caller builds the whole envelope, which must already contain a "data" object because
        /// SendReceiveAsync writes requestId into it; the target passed to the connection is null.
        /// </summary>
        public async Task<JObject> SendMessageAsync(JObject msg, CancellationToken ctoken)
        {
            return await SendReceiveAsync(msg, null, ctoken);
        }

        /// <summary>
        /// Sends the caller's pVar array as given to the device address and returns the whole reply
        /// data object.
        /// </summary>
        [LeafCall]
        public async Task<JObject> SetDevicePvarsAsync(string addr, JArray pvars, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = addr,
                ["data"] = new JObject
                {
                    ["type"] = "setSoftPanelPVarsCommand",
                    ["pVarValues"] = pvars,
                }
            };

            return await SendReceiveAsync(msg, null, ctoken);
        }

        /// <summary>
        /// Identifies the command by service and command id; args is embedded as given and may be
        /// any JArray the device accepts.
        /// </summary>
        [LeafCall]
        public async Task<JObject> ExecDeviceCommandAsync(string addr, string serviceId, string cmdId, JArray args, CancellationToken ctoken)
        {
            var msg = new JObject
            {
                ["dst"] = addr,
                ["data"] = new JObject
                {
                    ["type"] = "execSoftPanelCmdCommand",
                    ["serviceId"] = serviceId,
                    ["commandId"] = cmdId,
                    ["commandArgs"] = args,
                }
            };

            return await SendReceiveAsync(msg, null, ctoken);
        }

        /// <summary>
        /// Duplicates are detected with List.Contains, that is by the mapper's Equals, so
        /// registering the same mapper twice keeps one entry.
        /// </summary>
        public void Register(Model.Mapper m)
        {
            if (DestinationMappers.Contains(m))
            {
                return;
            }

            DestinationMappers.Add(m);
        }

        public void Deregister(Model.Mapper m)
        {
            DestinationMappers.Remove(m);
        }

        /// <summary>
        /// Bridge variable updates are not stored in the DataModel; each discovery receiver gets
        /// the raw message as a debug entry.
        /// </summary>
        private void HandleBridgeVarUpdateEvent(EventMessage msg)
        {
            foreach (IDiscoveryReceiver receiver in discoveryReceivers.ToArray())
            {
                receiver.AddDebugMessage(msg);
            }
        }

        /// <summary>
        /// The app variable name and value are both passed on in their string form, with the
        /// message's timestamp read as a long; a missing field makes a cast or ToString throw,
        /// which HandleEvent logs.
        /// </summary>
        private void HandleAppVarUpdatedEvent(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            m.ActionUpdateAppPvars(msg.src, msg.srcOwnerName, msg.data["appVar"].ToString(), (msg.data["value"]).ToString(), (long)msg.data["timestamp"], 0);
        }

        /// <summary>
        /// The event is added to the device's event list when the system-variable update changed
        /// something, or always when debug logs are enabled.
        /// </summary>
        void HandleDevicePVarUpdateEvent(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            string addr = msg.src;

            bool debugLogs = AppContext.LocalDataModel.DebugSettings.EnableLogs;

            bool update = m.ActionUpdateDeviceSysVars(addr, msg.srcOwnerName, msg.data);
            if (update || debugLogs)
            {
                m.ActionAddDevEvent(addr, msg.srcOwnerName, msg);
            }
        }

        void HandleAppVarUpdatesEvent(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            string src = msg.src;
            m.ActionUpdateAppVars(src, (JArray)msg.data["appVarValues"]);
        }

        void HandleDeviceCloseEvent(EventMessage msg)
        {
            DeviceClosedMessage.Send(msg.src, msg.srcOwnerName);
        }

        /// <summary>
        /// Each entry in "devices" is converted to BridgeDiscoveredDevice and handed to every
        /// receiver in turn, taking a fresh snapshot of the receiver list for each device.
        /// </summary>
        void HandleDeviceDiscoveredEvent(JObject data)
        {
            foreach (JToken deviceObj in (JArray)data["devices"])
            {
                BridgeDiscoveredDevice d = deviceObj.ToObject<BridgeDiscoveredDevice>();

                foreach (IDiscoveryReceiver receiver in discoveryReceivers.ToArray())
                {
                    receiver.BridgeDeviceDiscovered(d);
                }
            }
        }

        /// <summary>
        /// Here "devices" holds plain id strings, not objects; every receiver is told about each id
        /// in order.
        /// </summary>
        void HandleDeviceUndiscoveredEvent(JObject data)
        {
            foreach (string deviceId in (JArray)data["devices"])
            {
                foreach (IDiscoveryReceiver receiver in discoveryReceivers.ToArray())
                {
                    receiver.BridgeDeviceUndiscovered(deviceId);
                }
            }
        }

        void HandleDiscoveryErrorEvent(EventMessage msg)
        {
            foreach (IDiscoveryReceiver receiver in discoveryReceivers.ToArray())
            {
                receiver.BridgeDiscoveryError(msg);
            }
        }

        void HandleDiscoveryEndedEvent()
        {
            foreach (IDiscoveryReceiver receiver in discoveryReceivers.ToArray())
            {
                receiver.BridgeDiscoveryEnded();
            }
        }
        /// <summary>
        /// Broadcasts one message per removed device id, tagged with the message's source address.
        /// </summary>
        void HandleControllerDeviceRemovedEvent(EventMessage msg)
        {
            foreach (string deviceId in (JArray)msg.data["devices"])
            {
                ControllerDeviceRemovedEventMessage.Send(msg.src, deviceId);
            }
        }

        /// <summary>
        /// Broadcasts one message per added device object, passing the JSON object on unchanged.
        /// </summary>
        void HandleControllerDeviceAddedEvent(EventMessage msg)
        {
            foreach (JObject device in (JArray)msg.data["devices"])
            {
                ControllerDeviceAddedEventMessage.Send(msg.src, device);
            }
        }

        /// <summary>
        /// No duplicate check: a receiver added twice gets every callback twice, and RemoveReceiver
        /// takes out only one of the two entries.
        /// </summary>
        public void AddReceiver(IDiscoveryReceiver receiver)
        {
            discoveryReceivers.Add(receiver);
        }

        public void RemoveReceiver(IDiscoveryReceiver receiver)
        {
            discoveryReceivers.Remove(receiver);
        }

        /// <summary>
        /// async void, so HandleEventMessage does not wait for it, and exceptions raised after the
        /// first await do not reach HandleEvent's catch. The session PKI is rotated when the server
        /// sets "rotateLogin" or when the stored pfx or certificate chain is empty; the connected
        /// status is sent after any rotation finishes.
        /// </summary>
        async void HandleHelloAsync(EventMessage msg)
        {
            var pfx = AppContext.GetSessionPfx();
            var crtChain = AppContext.GetSessionCrtChain();

            if ((msg.data.Value<bool?>("rotateLogin") ?? false) || string.IsNullOrEmpty(pfx) || string.IsNullOrEmpty(crtChain))
            {
                //rotate session PKI
                Log.Debug("Upgrade session PKI");

                var db = new Cloud.DataBroker();
                Cloud.DataBroker.OnErrorHandler errorHandler = (DataErrorArgs errorArgs) =>
                {
                    Util.LogEx(errorArgs.Ex);
                    return true;
                };
                // Runs without a cancellation token; the new pfx and chain are read from the reply
                // and stored before the connected status goes out.
                var response = await db.LoginRotateAsync(errorHandler, CancellationToken.None);
                pfx = (string)response.Data["pfx"];
                crtChain = (string)response.Data["crtChain"];
                AppContext.LocalDataModel.ActionLoginRotateOk(pfx, crtChain);
            }

            SessionProxyConnectionStateMessage.Send(SessionProxyConnectionStateMessage.Status.Connected);
        }

        /// <summary>
        /// The feed topic must match exactly. Last-seen activities only update the last-seen alert,
        /// while other feed activities are added to the feed and also to the alert feed when
        /// flagged. The stream topics carry a trailing name, so they are matched by prefix and
        /// filed under the activity's name and owner.
        /// </summary>
        void HandleActivityEvent(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            Model.Activity activity = new Model.Activity((JObject)msg.data["activity"]);
            if (new ListKeyComparer().Equals(msg.topic, ACTIVITY_FEED_TOPIC))
            {
                if (activity.Type == Model.Activity.Kind.ACTIVITY_LAST_SEEN)
                {
                    m.ActionNotifyAlertLastSeenUpdated(activity);
                }
                else
                {
                    m.ActionAddActivityFeedItem(activity);
                    if (activity.Alert)
                    {
                        m.ActionAddAlertFeedItem(activity);
                    }
                }
            }
            else if (msg.topic.StartsWith(APP_ACTIVITY_STREAM_TOPIC))
            {
                m.ActionAddAppActivity(activity.Name, activity.Owner.Username, activity);
                if (activity.Alert)
                {
                    m.ActionAddAppAlert(activity.Name, activity.Owner.Username, activity);
                }
            }
            else if (msg.topic.StartsWith(DEVICE_ACTIVITY_STREAM_TOPIC))
            {
                m.ActionAddDeviceActivity(activity.Name, activity.Owner.Username, activity);
                if (activity.Alert)
                {
                    m.ActionAddDeviceAlert(activity.Name, activity.Owner.Username, activity);
                }
            }
        }

        /// <summary>
        /// Replaces the whole home map at once. "apps", "devices" and "studioSoftDevices" must all
        /// be arrays, since a missing one makes its foreach throw and leaves the map unchanged;
        /// only "bridges" may be absent, which yields an empty bridge list.
        /// </summary>
        void HandleHomeMapMessage(EventMessage msg)
        {
            JArray apps = (JArray)msg.data["apps"];
            JArray devices = (JArray)msg.data["devices"];
            JArray softDevices = (JArray)msg.data["studioSoftDevices"];
            JArray bridges = (JArray)msg.data["bridges"];  // May be null

            // Convert to lists
            List<Model.HomeApp> lA = new List<Model.HomeApp>();
            List<Model.HomeDevice> lD = new List<Model.HomeDevice>();
            List<Model.StudioSoftDevice> lSD = new List<Model.StudioSoftDevice>();
            List<Model.HomeBridge> lB = new List<Model.HomeBridge>();
            foreach (JObject app in apps)
            {
                lA.Add(new Model.HomeApp(app));
            }
            foreach (JObject device in devices)
            {
                lD.Add(new Model.HomeDevice(device));
            }
            foreach (JObject softDevice in softDevices)
            {
                lSD.Add(new Model.StudioSoftDevice(softDevice));
            }
            if (bridges != null)
            {
                foreach (JObject bridge in bridges)
                {
                    lB.Add(new Model.HomeBridge(bridge));
                }
            }

            // Save in AppContext
            AppContext.DataModel.ActionSetHomeMap(lA, lD, lSD, lB);
        }

        /// <summary>
        /// New items are stored under their own Name; an unknown nameType raises a debug alert and
        /// changes nothing.
        /// </summary>
        void HandleHomeMapAddMessage(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            JObject model = (JObject)msg.data["model"];
            switch ((string)model["nameType"])
            {
                case "app":
                    Model.HomeApp newApp = new Model.HomeApp(model);
                    m.ActionUpdateHomeApp(newApp.Name, newApp);
                    break;
                case "device":
                    Model.HomeDevice newDevice = new Model.HomeDevice(model);
                    m.ActionUpdateHomeDevice(newDevice.Name, newDevice);
                    break;
                case "softDevice":
                    Model.StudioSoftDevice newStudioSoftDevice = new Model.StudioSoftDevice(model);
                    m.ActionUpdateStudioSoftDevice(newStudioSoftDevice.Name, newStudioSoftDevice);
                    break;
                case "bridge":
                    Model.HomeBridge newBridge = new Model.HomeBridge(model);
                    m.ActionUpdateHomeBridge(newBridge.Name, newBridge);
                    break;
                default:
                    DebugAlert.Fail("Missing type");
                    break;
            }
        }

        /// <summary>
        /// Apps, devices and soft devices share one deletion keyed by name and owner, while bridges
        /// have their own; unknown types only raise a debug alert.
        /// </summary>
        void HandleHomeMapDeleteMessage(EventMessage msg)
        {
            string name = (string)msg.data["name"];
            switch ((string)msg.data["nameType"])
            {
                case "app":
                case "device":
                case "softDevice":
                    // App and device both are "home items for this purposes"
                    AppContext.DataModel.ActionDeleteHomeItem(name, (string)msg.data["ownerName"]);
                    break;
                case "bridge":
                    AppContext.DataModel.ActionDeleteHomeBridge(name, (string)msg.data["ownerName"]);
                    break;
                default:
                    DebugAlert.Fail("Missing type");
                    break;
            }
        }

        /// <summary>
        /// Stores the new model under the message's "name" field rather than the model's own Name,
        /// as the add handler uses.
        /// </summary>
        void HandleHomeMapUpdateMessage(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            JObject model = (JObject)msg.data["model"];
            string key = (string)msg.data["name"];
            switch ((string)model["nameType"])
            {
                case "app":
                    m.ActionUpdateHomeApp(key, new Model.HomeApp(model));
                    break;
                case "device":
                    m.ActionUpdateHomeDevice(key, new Model.HomeDevice(model));
                    break;
                case "softDevice":
                    m.ActionUpdateStudioSoftDevice(key, new Model.StudioSoftDevice(model));
                    break;
                case "bridge":
                    m.ActionUpdateHomeBridge(key, new Model.HomeBridge(model));
                    break;
                default:
                    DebugAlert.Fail("Missing type");
                    break;
            }
        }

        void HandleCircleUpdateEvent(EventMessage msg)
        {
            // Invalidate current map and circle state
            AppContext.DataModel.InvalidateCircle();

            // Notify everyone to get a new circle
            CircleUpdatedMessage.Send();
        }

        /// <summary>
        /// The "actionItem" field is converted to a JObject before building the model item; a
        /// missing field throws and is logged by HandleEvent.
        /// </summary>
        void HandleActionItemCreated(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            Model.ActionItem actionItem = new Model.ActionItem(msg.data["actionItem"].ToObject<JObject>());
            m.ActionAddActionItem(actionItem);
        }

        /// <summary>
        /// Action items are removed by their timestamp, which therefore serves as their key in the
        /// DataModel.
        /// </summary>
        void HandleActionItemDeleted(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            long timestamp = (long)msg.data["timestamp"];
            m.ActionRemoveActionItem(timestamp);
        }

        /// <summary>
        /// The topic must be exactly ["debugging"] or ["eventStream"]; any other topic only raises
        /// a debug alert and the frame is dropped.
        /// </summary>
        void HandleAppEvent(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            Model.AppEventStreamDataFrame dataFrame = new Model.AppEventStreamDataFrame(msg.data);

            if (new ListKeyComparer().Equals(msg.topic, new List<string> { "debugging" }))
            {
                m.ActionAddAppDebugEvent(msg.src, msg.srcOwnerName, dataFrame);
            }
            else if (new ListKeyComparer().Equals(msg.topic, new List<string> { "eventStream" }))
            {
                m.ActionAddAppEvent(msg.src, msg.srcOwnerName, dataFrame);
            }
            else
            {
                DebugAlert.Fail("Unhandled topic type");
            }
        }

        /// <summary>
        /// Clears the app's stored events before adding the description frame, so the description
        /// becomes the first entry of a fresh stream.
        /// </summary>
        void HandleAppEventInit(EventMessage msg)
        {
            DataModel m = AppContext.DataModel;
            m.ActionClearAppEvents(msg.src, msg.srcOwnerName);
            Model.AppEventStreamDescriptionFrame dataFrame = new Model.AppEventStreamDescriptionFrame(msg.data);
            m.ActionAddAppEvent(msg.src, msg.srcOwnerName, dataFrame);
        }

        /// <summary>
        /// Protocol and bridge connect or disconnect events are ignored on purpose, and unknown
        /// types are only logged at debug level. The batch pVar and app-variable events update the
        /// DataModel and also reach the mappers through HandleSwitcherMessage.
        /// </summary>
        void HandleEventMessage(object sender, EventMessage msg)
        {
            string type = ((string)msg.data["type"]);
            switch (type)
            {
                case "protocolEnabledEvent":
                case "protocolDisabledEvent":
                case "bridgeConnectedEvent":
                case "bridgeDisconnectedEvent":
                    break;
                case "activityEvent":
                    HandleActivityEvent(msg);
                    break;
                case "actionItemCreated":
                    HandleActionItemCreated(msg);
                    break;
                case "actionItemDeleted":
                    HandleActionItemDeleted(msg);
                    break;
                case "bridgeVarUpdated":
                    HandleBridgeVarUpdateEvent(msg);
                    break;
                case "pVarUpdated":
                    HandleDevicePVarUpdateEvent(msg);
                    break;
                case "appVarUpdated":
                    HandleAppVarUpdatedEvent(msg);
                    break;
                // On device
                case "closeDeviceEvent":
                    HandleDeviceCloseEvent(msg);
                    break;
                case "hello":
                    // Not awaited; the async void handler continues on its own after this switch
                    // returns.
                    HandleHelloAsync(msg);
                    break;
                case "homeMap":
                    HandleHomeMapMessage(msg);
                    break;
                case "homeMapAdd":
                    HandleHomeMapAddMessage(msg);
                    break;
                case "homeMapDelete":
                    HandleHomeMapDeleteMessage(msg);
                    break;
                case "homeMapUpdate":
                    HandleHomeMapUpdateMessage(msg);
                    break;
                case "circleUpdateEvent":
                    HandleCircleUpdateEvent(msg);
                    break;
                case "deviceDiscoveredEvent":
                    HandleDeviceDiscoveredEvent(msg.data);
                    break;
                case "deviceUndiscoveredEvent":
                    HandleDeviceUndiscoveredEvent(msg.data);
                    break;
                case "discoveryErrorEvent":
                    HandleDiscoveryErrorEvent(msg);
                    break;
                case "discoveryEndedEvent":
                    HandleDiscoveryEndedEvent();
                    break;
                case "controllerDeviceRemovedEvent":
                    HandleControllerDeviceRemovedEvent(msg);
                    break;
                case "controllerDeviceAddedEvent":
                    HandleControllerDeviceAddedEvent(msg);
                    break;
                case "appEvent":
                    HandleAppEvent(msg);
                    break;
                case "appEventInit":
                    HandleAppEventInit(msg);
                    break;
                case "softPanelPVarUpdatesEvent":
                case "softPanelPVarValuesEvent":
                    HandleDevicePVarMessage(msg);
                    break;
                case "appVarUpdatesEvent":
                case "appVarValuesEvent":
                    HandleAppVarUpdatesEvent(msg);
                    HandleSwitcherMessage(msg);
                    break;
                default:
                    Log.Debug("Unknown message: " + JsonConvert.SerializeObject(msg));
                    break;
            }
        }

        /// <summary>
        /// Interlocked.Increment returns the new value, so subtracting 1 hands out "0", "1", "2"
        /// and so on, with no repeats even under concurrent calls.
        /// </summary>
        private string AllocReqId()
        {
            return (Interlocked.Increment(ref nextReqId) - 1).ToString();
        }

        /// <summary>
        /// The order matters: check cancellation, make sure the session proxy is up, stamp the
        /// requestId, register the holder, and only then send. Registering before sending ensures
        /// that even a very fast reply finds its entry in pendingReqs. The holder gets ctoken and
        /// the 30-second timeout.
        /// </summary>
        protected async Task<JObject> SendReceiveAsync(JObject msg, string target, CancellationToken ctoken)
        {
            if (CancelAll || ctoken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            var connected = await ConnectSessionProxyAsync();
            if (!connected)
            {
                throw new AsyncMessageHandlerErrorException(AsyncErrorReason.ConnectionLost, "connectionLost", "Connection was never established");
            }

            var connection = Connection;
            if (connection == null)
            {
                throw new AsyncMessageHandlerErrorException(AsyncErrorReason.ConnectionLost, "connectionLost", "Connection was lost");
            }

            var reqId = AllocReqId();
            // Changes the caller's message in place; msg must already contain a "data" object, or
            // this line throws before anything is registered.
            msg["data"]["requestId"] = new JValue(reqId);

            var holder = new AsyncRequestHolder(ctoken, MSG_TIMEOUT_MS);
            Task<JObject> toReturn = holder.Task;
            // Ids from AllocReqId are unique, so this add succeeds and its result can be ignored.
            pendingReqs.TryAdd(reqId, holder);

            try
            {
                Log.Debug($"<== Sending request: {reqId}");
                await connection.SendAsync(msg, target);
            }
            catch (Exception ex)
            {
                Util.LogEx(ex);
                if (pendingReqs.TryRemove(reqId, out holder))
                {
                    holder.SetError(ex);
                }
            }

            return await toReturn;
        }

        /// <summary>
        /// One-way send with no holder registered. Only the "bridge" target triggers
        /// ConnectSessionProxyAsync, so other targets rely on a channel that is already open; a
        /// requestId is still stamped so the message has the same shape as a request.
        /// </summary>
        protected async Task SendAsync(JObject msg, string target)
        {
            if (CancelAll)
            {
                throw new TaskCanceledException();
            }

            if (target == "bridge")
            {
                var connected = await ConnectSessionProxyAsync();
                if (!connected)
                {
                    throw new AsyncMessageHandlerErrorException(AsyncErrorReason.ConnectionLost, "connectionLost", "Connection was never established");
                }
            }

            var connection = Connection;
            if (connection == null)
            {
                throw new AsyncMessageHandlerErrorException(AsyncErrorReason.ConnectionLost, "connectionLost", "Connection was lost");
            }

            var reqId = AllocReqId();
            msg["data"]["requestId"] = new JValue(reqId);

            await connection.SendAsync(msg, target);
        }

        /// <summary>
        /// Fans the message out to every app address it concerns. For each one, the matching
        /// mapper, if any, handles it first, and the DataModel then records it for that app. When
        /// no target is found, nothing happens.
        /// </summary>
        private void HandleSwitcherMessage(EventMessage msg)
        {
            foreach (var dst in GetTargetAddresses(msg.src))
            {
                var parsedMsg = GetParsedMessage(msg, dst);  // Parse each time, since lots of handlers

                // Handle mapper
                var recvMapper = DestinationMappers.Where(m => m.DAppAddress == dst).FirstOrDefault();
                if (recvMapper != null)
                {
                    recvMapper.HandleMessage(parsedMsg);
                }

                AppContext.DataModel.ActionUpdateAppMesage(dst, parsedMsg);
            }
        }

        // Create a parsed object up front so many consumers don't need to do it
        private Model.ParsedMapperMessage GetParsedMessage(EventMessage obj, string dappAddr)
        {
            string type = ((string)obj.data["type"]);
            Model.ParsedMapperMessage parsedMsg = new Model.ParsedMapperMessage();

            switch (type)
            {
                // SOURCE: App Variables
                case "appVarValuesEvent":
                case "appVarUpdatesEvent":
                    parsedMsg.UpdateSourceType = Model.ActionTarget.Type.AppVar;
                    var appVarPair = (JArray)obj.data["appVarValues"][0];
                    parsedMsg.SourceAppVarName = (string)appVarPair[0];
                    object value;
                    if (appVarPair[1].Type == JTokenType.String)
                    {
                        value = (string)appVarPair[1];
                    }
                    else
                    {
                        value = appVarPair[1];
                    }
                    parsedMsg.Value = new Model.DataValue { Value = value };
                    break;

                // SOURCE: Device Variables
                case "softPanelPVarValuesEvent":
                case "softPanelPVarUpdatesEvent":
                    parsedMsg.UpdateSourceType = Model.ActionTarget.Type.DevicePVar;

                    var devPVarTriple = (JArray)obj.data["pVarValues"][0];

                    // Find the device
                    string devAddr = obj.src;
                    Model.HomeDevice homeDevice = AppContext.DataModel.GetHomeDevice(devAddr);
                    Model.HomeApp homeApp = AppContext.DataModel.GetHomeApp(dappAddr);
                    
                    if (homeDevice == null || homeApp == null)
                        return null;

                    var names = from l in homeApp.DeviceLinks
                                where homeDevice.CompareForLink(l)
                                select l;

                    parsedMsg.SourceDeviceLinkNames.AddRange(names.Select(l => l.LinkName));
                    parsedMsg.SourceDeviceServiceName = (string)devPVarTriple[0];
                    parsedMsg.SourceDevicePVarName = (string)devPVarTriple[1];
                    parsedMsg.Value = new Model.DataValue { Value = devPVarTriple[2] };
                    break;
            }

            return parsedMsg;
        }

        // Find out who this message relates to
        private List<string> GetTargetAddresses(string srcAddress)
        {
            List<string> lToReturn = new List<string>();

            // If this is an app, keep it simple
            if (AppContext.DataModel.GetHomeApp(srcAddress) != null)
            {
                lToReturn.Add(srcAddress);
            }
            else
            {
                // If this is a device message, send to all apps that know about that device
                Model.HomeDevice device = AppContext.DataModel.GetHomeDevice(srcAddress);
                if (device != null)
                {
                    List<Model.HomeApp> allApps = AppContext.DataModel.GetHomeAppList();
                    foreach (var app in allApps)
                    {
                        int count = app.DeviceLinks.Where(l => device.CompareForLink(l)).Count();
                        if (count > 0)
                        {
                            lToReturn.Add(app.Addr);
                        }
                    }
                }
            }

            return lToReturn;
        }

    }
}
