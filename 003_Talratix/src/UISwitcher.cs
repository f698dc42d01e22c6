/*
 * Keeps the app's message paths to its home bridges and to the cloud session proxy, and chooses
 * per message whether to send through a direct bridge link or through the proxy. SendAsync routes
 * by destination. A device command goes over a connection from bridgeMap when the target device
 * runs locally and its bridge is connected, and over the session proxy otherwise. StartObserving
 * subscribes to bridge and device list changes and scans all bridges; each change then refreshes,
 * opens or clears the affected bridge's map entry under refreshLock. Every connection forwards
 * messages to EventReceived and closes to Connection_Closed, which tears the connection down and,
 * for the session proxy, schedules a reconnect with a growing randomized delay while the user is
 * logged in.
 */
using System;
using Talratix.Droid.Common;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Talratix.Message;
using Talratix.Model;
using Talratix.Droid.Common;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using Serilog;
using WebSocketSharp;

namespace Talratix
{
    /// <summary>
    /// Implements the change handler interface for both the bridge and the device collections, so
    /// StartObserving registers the same instance twice and it receives both kinds of notification.
    /// </summary>
    internal class UISwitcher : BaseObservable,
        DataModel.IDataCollectionChangedHandler<HomeBridge>,
        DataModel.IDataCollectionChangedHandler<HomeDevice>
    {
        #region Private Members
        
        /// <summary>
        /// Backing fields for the state properties below; they change only through the private
        /// setters, so each change raises a property notification.
        /// </summary>
        private bool isBridgeConnecting = false;
        private bool isSessionProxyConnected = false;
        private bool isSessionProxyConnecting = false;
        /// <summary>
        /// Factories passed to the constructor. The session proxy factory is async and the bridge
        /// factory is synchronous; a null result makes the matching connect method return false.
        /// </summary>
        private readonly CreateConnectionFn createSessionProxyConnectionAsync;
        private readonly HintReconnectEdgeFn hintReconnectEdgeAsync;
        private readonly GetBridgeConnectionFn createBridgeConnection;
        /// <summary>
        /// Assigned before ConnectAsync and cleared only by DisconnectAndDisposeSessionProxyNoLock,
        /// so Connection_Closed can identify the proxy by reference.
        /// </summary>
        private AsyncConnection sessionProxyConnection;
        /// <summary>
        /// Serializes connecting and disconnecting the session proxy; Connection_Closed avoids
        /// taking it while a connect holds it.
        /// </summary>
        private Nito.AsyncEx.AsyncLock sessionProxyConnectionAsyncLock = new Nito.AsyncEx.AsyncLock();
        /// <summary>
        /// Shared bridge connection from the factory. RefreshBridgeAsync also stores it in
        /// bridgeMap for local bridges, but only DisconnectAndDisposeBridgeConnection disposes it.
        /// </summary>
        private BridgeAsyncConnection bridgeConnection;
        /// <summary>
        /// Per-bridge links used for local routing, keyed by bridge name and owner. Values are
        /// either BridgeSocketConnection instances owned by this map or the shared
        /// bridgeConnection, and one connection may sit under several keys.
        /// </summary>
        private ConcurrentDictionary<HomeObjectKey, AsyncConnection> bridgeMap = new ConcurrentDictionary<HomeObjectKey, AsyncConnection>();
        /// <summary>
        /// Cancelled and cleared by StopObserving; scans and change handlers pass its token to
        /// RefreshBridgeAsync, where only the local-bridge start uses it.
        /// </summary>
        private CancellationTokenSource scanTCS;
        private const int InitialReconnectDelaySecs = 2;
        private const int MaxReconnectDelaySecs = 900;
        /// <summary>
        /// Current backoff in seconds for session proxy reconnects; DetermineNewReconnectDelay
        /// grows it and a successful connect resets it to InitialReconnectDelaySecs.
        /// </summary>
        private int reconnectDelay = InitialReconnectDelaySecs;
        private Random delayRandom = new Random();
        /// <summary>
        /// Only one pending reconnect timer is tracked; TearDownTimer stops and forgets it before
        /// another is scheduled or after a connect succeeds.
        /// </summary>
        private IAppTimer reconnectTimer;
        private bool isObserving;
        /// <summary>
        /// Reentrancy guards: set while a disconnect runs, so the Closed event it may raise does
        /// not start a second teardown of the same connection.
        /// </summary>
        private bool disconnectingSessionProxy;
        private bool disconnectingBridge;
        /// <summary>
        /// Serializes RefreshBridgeAsync so its bridgeMap check and the later insert are not
        /// interleaved with another refresh of the same bridge, which could otherwise open two
        /// connections.
        /// </summary>
        private AsyncLock refreshLock = new AsyncLock();
        #endregion Private Members

        #region Public Members

        /// <summary>
        /// Derived from the shared bridge connection and so has no setter; its change notification
        /// is raised by hand through OnPropertyChanged or InvokeBridgeConnected after the
        /// connection changes.
        /// </summary>
        public bool IsBridgeConnected => bridgeConnection?.IsBridgeConnected ?? false;
        public bool IsBridgeConnecting
        {
            get => isBridgeConnecting;
            private set
            {
                isBridgeConnecting = value;
                OnPropertyChanged(nameof(IsBridgeConnecting));
            }
        }
        
        public bool IsSessionProxyConnected
        {
            get => isSessionProxyConnected;
            private set
            {
                isSessionProxyConnected = value;
                Log.Information($"UISwitcher: IsSessionProxyConnected Status Changed: {value}");
                OnPropertyChanged(nameof(IsSessionProxyConnected));
            }
        }

        public bool IsSessionProxyConnecting
        {
            get => isSessionProxyConnecting;
            private set
            {
                isSessionProxyConnecting = value;
                Log.Information($"UISwitcher: IsSessionProxyConnecting Status Changed: {value}");
                OnPropertyChanged(nameof(IsSessionProxyConnecting));
            }
        }

        private DataModel CloudCache => AppContext.DataModel;

        /// <summary>
        /// Single outlet for messages from every connection: the session proxy, the shared bridge
        /// connection and each BridgeSocketConnection all forward through Connection_EventReceived.
        /// </summary>
        internal event AsyncConnectionEventHandler EventReceived;

        #endregion Public Members

        #region Constructor

        /// <summary>
        /// Only stores the factories; nothing connects until ConnectSessionProxyAsync or
        /// ConnectBridgeAsync is called.
        /// </summary>
        public UISwitcher(CreateConnectionFn createFn, HintReconnectEdgeFn hintEdgeFn, GetBridgeConnectionFn createBridgeFn)
        {
            createSessionProxyConnectionAsync = createFn;
            hintReconnectEdgeAsync = hintEdgeFn;
            createBridgeConnection = createBridgeFn;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Routes one message by dst. "bridge" and "manager" go over the shared bridge connection
        /// and "cloud" over the session proxy; any other value is a device command addressed by
        /// msg["dst"]. A command for a connected, locally executing device whose bridge is
        /// connected goes through RouteMessageAsync. For a locally executing device that is not
        /// connected, nothing is sent.
        /// </summary>
        public async Task SendAsync(JObject msg, string dst)
        {
            //Bridge Endpoing from web manager
            if (dst == "bridge" || dst == "manager")
            {
                await bridgeConnection.SendAsync(Util.SerializeObject(msg), dst);
            }
            //Cloud Endpoint
            else if (dst == "cloud")
            {
                await sessionProxyConnection.SendAsync(Util.SerializeObject(msg), dst);
            }
            //Normal UI command endpoint
            else
            {
                // The device address comes from the message body, not from the dst argument.
                var dstAddr = (string)msg["dst"];
                // Device addresses are expected to be unique: SingleOrDefault returns null when
                // none matches and throws when two devices share the address.
                try
                {
                    //Look up the device in question, see if it routes over the bridge
                    var dev = AppContext.DataModel.GetHomeDeviceList()
                            .SingleOrDefault(d => d.Addr == dstAddr);

                    //Route over that peers own connection if the user is on the same WiFi network as the bridge
                    if (dev != null && dev.LocallyExecuting)
                    {
                        //If the device belongs to a bridge, and that bridge is connected, route directly
                        if (!dev.Connected)
                            return;

                        // Matches the bridge by both name and owner, as bridgeMap keys do; a
                        // device whose bridge is missing or disconnected falls through to the
                        // session proxy.
                        var bridgeName = dev.BridgeName;
                        var ownerName = dev.BridgeOwnerName;
                        var bridge = AppContext.DataModel.GetHomeBridgeList()
                                .SingleOrDefault(b => b.Name == bridgeName && b.OwnerName == ownerName);
                        if (bridge != null && bridge.Connected)
                        {
                            await RouteMessageAsync(bridge.Name, bridge.OwnerName, msg);
                            return;
                        }
                    }

                    //Otherwise, route over the session proxy
                    await sessionProxyConnection.SendAsync(Util.SerializeObject(msg), dst);
                }
                catch (AsyncMessageHandlerErrorException e)
                {
                    // Only AsyncMessageHandlerErrorException is caught and logged; any other
                    // exception propagates to the caller.
                    Util.LogEx(e);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods
        
        /// <summary>
        /// Forwards each connection's message unchanged to EventReceived subscribers, keeping the
        /// source string the connection supplied.
        /// </summary>
        private void Connection_EventReceived(string source, AsyncConnectionEventEventArgs e)
        {
            EventReceived?.Invoke(source, e);
        }
        
        /// <summary>
        /// Identifies the closed connection by reference and handles three cases: the session
        /// proxy, the shared bridge connection and a BridgeSocketConnection from bridgeMap. A
        /// sender matching none of them is ignored.
        /// </summary>
        private void Connection_Closed(object sender, AsyncConnectionCloseEventArgs e)
        {
            if (sender == sessionProxyConnection)
            {
                // A close raised from inside a disconnect is left to that disconnect. One raised
                // during a connect, which holds the session proxy lock, disposes without it; any
                // other takes the lock synchronously.
                // DisconnectAndDisposeSessionProxyNoLock unhooks this handler and clears the
                // field, so a later close event from the same connection no longer matches
                // sessionProxyConnection.
                if (disconnectingSessionProxy)
                    return;
                if (IsSessionProxyConnecting)
                    DisconnectAndDisposeSessionProxyNoLock();
                else
                    DisconnectAndDisposeSessionProxy();
                // Stops any pending reconnect before another is scheduled, so only one timer is
                // tracked.
                TearDownTimer();
                SessionProxyConnectionStateMessage.Send(SessionProxyConnectionStateMessage.Status.Disconnected);
                // Reconnects only while a user is logged in; otherwise the proxy stays down until
                // ConnectSessionProxyAsync is called again.
                if (AppContext.UserLoggedIn)
                {
                    // A normal closure (1000) reconnects at once and leaves the backoff unchanged.
                    // Any other code grows the delay first, for example from 2 seconds to 4 or 5.
                    if (e.Code == 1000)
                    {
                        Log.Debug("Immediate reconnect SessionProxy from HandleConnectionClosed");
                        ScheduleOpenConnection(0);  // general immediate reconnect
                    }
                    else
                    {
                        Log.Debug("Delayed reconnect SessionProxy from HandleConnectionClosed");
                        reconnectDelay = DetermineNewReconnectDelay(reconnectDelay);
                        ScheduleOpenConnection(reconnectDelay);
                    }
                }
                return;
            }
            if (sender == bridgeConnection)
            {
                // Disposal also removes the bridgeMap entries that point to the shared connection,
                // so local bridges lose their route until a later refresh stores it again.
                DisconnectAndDisposeBridgeConnection();
                Log.Information($"Bridge closed: code {e.Code}, reason: {e.Reason}");
                OnPropertyChanged(nameof(IsBridgeConnected));
                return;
            }
            if (sender is BridgeSocketConnection)
            {
                Log.Information($"Bridge Socket closed: Code:{e.Code}; Reason: {e.Reason}");
                // If no map entry holds this sender, SingleOrDefault yields a default pair with a
                // null key, so nothing is removed.
                var kvp = bridgeMap.SingleOrDefault(p => p.Value == sender);
                // The connection is disposed only when this call is the one that removed the
                // entry.
                if (kvp.Value != null && bridgeMap.TryRemove(kvp.Key, out var connection))
                {
                    DisposeBridgeConnection(connection);
                }
            }
        }

        /// <summary>
        /// Stops and forgets the tracked timer; does nothing when none is pending.
        /// </summary>
        private void TearDownTimer()
        {
            if (reconnectTimer != null)
            {
                reconnectTimer.Stop();
                reconnectTimer = null;
            }
        }

        /// <summary>
        /// Returns twice the current delay plus a random part below the current delay, capped at
        /// MaxReconnectDelaySecs. For example, 2 gives 4 or 5, 5 gives 10 to 14, and any delay of
        /// 450 or more gives 900.
        /// </summary>
        private int DetermineNewReconnectDelay(int delay)
        {
            // full jitter
            var randomized = delayRandom.Next(delay);

            return Math.Min(delay * 2 + randomized, MaxReconnectDelaySecs);
        }

        /// <summary>
        /// Creates a timer and starts it with the delay converted to milliseconds; if the platform
        /// returns no timer, nothing is scheduled. The callback retries the connect and, on
        /// failure, schedules itself again with a longer delay, so failed attempts keep
        /// rescheduling.
        /// </summary>
        private void ScheduleOpenConnection(int timeoutSeconds)
        {
            Log.Debug($"Scheduling SessionProxy reconnect in {timeoutSeconds} seconds");
            reconnectTimer = AppContext.PlatformApp.CreateTimer();
            reconnectTimer?.Start(timeoutSeconds * 1000, async reconnectTimer =>
            {
                // The ScheduleOpenConnection from HandleConnectionClosed assumes
                // that only ever one one this timer is in play, so be safe and
                // wipe this timer and start the reconnect process
                TearDownTimer();

                // When a connect is already running, this tick does nothing and leaves the outcome
                // to that attempt.
                if (!IsSessionProxyConnecting)
                {
                    Log.Debug("Trying to reconnect SessionProxy from ScheduleOpenConnection");
                    // ConnectSessionProxyAsync also returns true when already connected, so no
                    // reschedule happens then.
                    if (!await ConnectSessionProxyAsync())
                    {
                        reconnectDelay = DetermineNewReconnectDelay(reconnectDelay);
                        ScheduleOpenConnection(reconnectDelay);
                    }
                }
            });
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Tears down the session proxy, the shared bridge connection, each remaining map
        /// connection and the data model subscriptions, in that order. The shared connection's own
        /// disposal removes it from bridgeMap first, so the loop does not dispose it again.
        /// </summary>
        public void DisconnectAndDispose()
        {
            DisconnectAndDisposeSessionProxy();
            DisconnectAndDisposeBridgeConnection();
            foreach (var conn in bridgeMap.Values)
            {
                DisposeBridgeConnection(conn);
            }
            bridgeMap.Clear();
            StopObserving();
        }

        /// <summary>
        /// Lets outside code raise the change notification for IsBridgeConnected, which has no
        /// setter of its own.
        /// </summary>
        public void InvokeBridgeConnected()
        {
            OnPropertyChanged(nameof(IsBridgeConnected));
        }

        /// <summary>
        /// Subscribes and creates the scan token only once, but starts a full bridge scan on every
        /// call without awaiting it. The token created here is read by every scan and every
        /// handler-started refresh.
        /// </summary>
        public void StartObserving()
        {
            if (!isObserving)
            {
                CloudCache.StartListenHomeBridgeList(this);
                CloudCache.StartListenHomeDeviceList(this);
                scanTCS = new CancellationTokenSource();
                isObserving = true;
            }
            ScanAllBridges()
                .FireAndForget();
        }
        
        /// <summary>
        /// Cancels the token given to in-flight refreshes and unsubscribes; existing bridge
        /// connections stay open until DisconnectAndDispose.
        /// </summary>
        public void StopObserving()
        {
            if (isObserving)
            {
                if (scanTCS != null)
                {
                    scanTCS.Cancel();
                    scanTCS = null;
                }
                CloudCache.StopListenHomeBridgeList(this);
                CloudCache.StopListenHomeDeviceList(this);
                isObserving = false;
            }
        }

        /// <summary>
        /// Connects the session proxy under its lock and returns true at once if it is already
        /// connected. It returns false if the factory gives null or the connect fails. On success
        /// it clears any pending reconnect timer, resets the backoff and starts the reconnect hint
        /// without awaiting it.
        /// </summary>
        public async Task<bool> ConnectSessionProxyAsync()
        {
            using (await sessionProxyConnectionAsyncLock.LockAsync())
            {
                if (IsSessionProxyConnected)
                {
                    return true;
                }

                try
                {
                    IsSessionProxyConnecting = true;
                    // Stored in the field before connecting, so a close raised during ConnectAsync
                    // matches sessionProxyConnection in Connection_Closed.
                    sessionProxyConnection = await createSessionProxyConnectionAsync(AppContext.LogoutToken);
                    if (sessionProxyConnection == null)
                        return false;
                    // Handlers are attached before ConnectAsync so events and closes during the
                    // handshake are not missed.
                    sessionProxyConnection.EventReceived += Connection_EventReceived;
                    sessionProxyConnection.Closed += Connection_Closed;
                    var result = await sessionProxyConnection.ConnectAsync();
                    if (!result.success)
                    {
                        // Uses the NoLock variant because this method already holds the lock,
                        // which is not reentrant; taking it again would wait on itself.
                        DisconnectAndDisposeSessionProxyNoLock();
                        return result.success;
                    }
                    IsSessionProxyConnected = true;
                    TearDownTimer();
                    reconnectDelay = InitialReconnectDelaySecs;
                    hintReconnectEdgeAsync(AppContext.LogoutToken).FireAndForget();
                    return result.success;
                }
                finally
                {
                    // Runs on every exit, including the null and failure returns, so
                    // IsSessionProxyConnecting does not stay set after the method returns.
                    IsSessionProxyConnecting = false;
                }
            }
        }

        /// <summary>
        /// Blocks the calling thread until the lock is free, so a disconnect waits for an
        /// in-progress connect to finish.
        /// </summary>
        public void DisconnectAndDisposeSessionProxy()
        {
            using (sessionProxyConnectionAsyncLock.Lock())
            {
                DisconnectAndDisposeSessionProxyNoLock();
            }
        }

        /// <summary>
        /// Tears down the session proxy without taking the lock; callers either hold it or run
        /// during a connect that does. Returns at once when there is no connection or a teardown is
        /// already running.
        /// </summary>
        public void DisconnectAndDisposeSessionProxyNoLock()
        {
            if (sessionProxyConnection == null || disconnectingSessionProxy)
                return;

            try
            {
                disconnectingSessionProxy = true;
                // Disconnect may raise Closed while the handlers are still attached; the flag set
                // above makes Connection_Closed return early.
                sessionProxyConnection.Disconnect();
                IsSessionProxyConnected = false;
                // Drops any bridgeMap entry that refers to this connection before it is disposed.
                RemoveConnection(sessionProxyConnection);
                sessionProxyConnection.Dispose();
                sessionProxyConnection.EventReceived -= Connection_EventReceived;
                sessionProxyConnection.Closed -= Connection_Closed;
                sessionProxyConnection = null;
            }
            finally
            {
                disconnectingSessionProxy = false;
            }
        }

        /// <summary>
        /// Opens the shared bridge connection without any lock. Returns true if already connected,
        /// and false if the factory returns null or the connect fails.
        /// </summary>
        public async Task<bool> ConnectBridgeAsync()
        {
            if (IsBridgeConnected)
            {
                return true;
            }

            try
            {
                IsBridgeConnecting = true;

                // Stored in the field before connecting, so Connection_Closed can match a close
                // raised during the handshake.
                bridgeConnection = createBridgeConnection();
                if (bridgeConnection == null)
                    return false;
                bridgeConnection.EventReceived += Connection_EventReceived;
                bridgeConnection.Closed += Connection_Closed;
                var result = await bridgeConnection.ConnectAsync();
                // Raised whether or not the connect succeeded, so observers re-read
                // IsBridgeConnected.
                OnPropertyChanged(nameof(IsBridgeConnected));
                if (!result.success)
                {
                    // Disposal clears the field and raises the notification again, so the next
                    // call creates a fresh connection.
                    DisconnectAndDisposeBridgeConnection();
                }
                return result.success;
            }
            finally
            {
                IsBridgeConnecting = false;
            }
        }

        /// <summary>
        /// Follows the same pattern as the session proxy teardown. The flag makes the call from
        /// Connection_Closed, triggered by the Closed event that Disconnect raises, return early.
        /// </summary>
        public void DisconnectAndDisposeBridgeConnection()
        {
            if (bridgeConnection == null || disconnectingBridge)
                return;

            try
            {
                disconnectingBridge = true;
                bridgeConnection.Disconnect();
                // Local bridges stored this shared connection in bridgeMap and
                // ClearBridgeConnection never disposes it, so their entries are removed here,
                // where its lifetime ends.
                RemoveConnection(bridgeConnection);
                bridgeConnection.Dispose();
                bridgeConnection.EventReceived -= Connection_EventReceived;
                bridgeConnection.Closed -= Connection_Closed;
                bridgeConnection = null;
                OnPropertyChanged(nameof(IsBridgeConnected));
            }
            finally
            {
                disconnectingBridge = false;
            }
        }

        /// <summary>
        /// Connection has gone down, remove all references to it
        /// </summary>
        /// <param name="connection"></param>
        private void RemoveConnection(AsyncConnection connection)
        {
            // ConcurrentDictionary.Keys returns a snapshot, so removing entries inside the loop
            // does not break the enumeration; every key holding the connection is removed.
            foreach (var key in bridgeMap.Keys)
            {
                if (bridgeMap[key] == connection)
                {
                    bridgeMap.Remove(key, out connection);
                }
            }
        }
        
        /// <summary>
        /// Sets up connections to all known bridges that are reachable
        /// from the client, updating the local connection map as it goes along.
        /// </summary>
        private async Task ScanAllBridges()
        {
            // Refreshes bridges one after another; each refresh waits on refreshLock, so the scan
            // also queues behind refreshes started by change handlers.
            var allBridges = CloudCache.GetHomeBridgeList();
            foreach (var bridge in allBridges)
            {
                await RefreshBridgeAsync(bridge.Name, bridge.OwnerName, scanTCS.Token);
            }
        }
        
        /// <summary>
        /// Brings one bridge's map entry in line with the data model. An existing entry is dropped
        /// when no connected, locally executing device uses the bridge, and is otherwise sent fresh
        /// capabilities. A missing entry is created only for a connected bridge that has such a
        /// device: local bridges reuse the shared connection and LAN bridges get a new
        /// BridgeSocketConnection. Any other bridge stays unmapped, and its devices route through
        /// the session proxy.
        /// </summary>
        private async Task RefreshBridgeAsync(string bridgeName, string bridgeOwnerName, CancellationToken ctoken)
        {
            using (await refreshLock.LockAsync())
            {
                var key = new HomeObjectKey(bridgeName, bridgeOwnerName);
                if (bridgeMap.ContainsKey(key))
                {
                    //Connection in place, do some garbage collection 
                    if (!BridgeHasConnections(bridgeName, bridgeOwnerName))
                    {
                        ClearBridgeConnection(bridgeName, bridgeOwnerName);
                    }
                    else
                    {
                        // Resends capabilities so device token changes reach a bridge that is
                        // already mapped.
                        await SetBridgeCapabilities(bridgeMap[key]);
                    }
                    return;
                }

                //No connection yet, create one if it is required
                if (!BridgeHasConnections(bridgeName, bridgeOwnerName))
                    return;

                var bridge = CloudCache.GetHomeBridge(bridgeName, bridgeOwnerName);
                if (bridge == null || !bridge.Connected)
                    return;

                if (bridge.IsLocal)
                {
                    if (bridgeConnection == null)
                    {
                        //pipe may be null if we are still connecting to cloud
                        Log.Debug("Local Bridge was null, skipping add in scan");
                        return;
                    }

                    // Captured before the await, so the entry stores the connection that existed
                    // when the start began even if the field changes meanwhile.
                    var pipeClient = bridgeConnection;
                    try
                    {
                        //Kick off corresponding client
                        await AppContext.AsyncClient.StartLocalConnectionAsync(AppContext.CurrentSessionId, ctoken);
                        // Mapped only after the local start succeeds; an exception is logged and
                        // leaves the bridge unmapped for a later refresh to retry.
                        bridgeMap[key] = pipeClient;
                        await SetBridgeCapabilities(pipeClient);
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Error($"LocalBridge: StartLocalConnectionAsync failed. Ex: {e}");
                        return;
                    }
                }
                    
                if (bridge.IsOnLAN())
                {
                    // A LAN bridge without a private address cannot be reached directly and stays
                    // unmapped.
                    if (string.IsNullOrEmpty(bridge.PrivateIp))
                        return;

                    var success = false;
                    // The factory hooks Closed and EventReceived, so a socket that later closes is
                    // removed from bridgeMap by Connection_Closed.
                    var conn = CreateBridgeConnection(bridge,
                        AppContext.GetSessionPfx(), 
                        AppContext.GetAuthToken(),
                        AppContext.GetSessionCrtChain());
                    var tcs = new TaskCompletionSource<bool>();
                    // BridgeSocketConnection.ConnectAsync runs the blocking WebSocket Connect
                    // before its first await. It is started on a new thread to keep the caller's
                    // thread free, and the completion source carries the result or exception back.
                    new Thread(async () =>
                    {
                        try
                        {
                            var result = await conn.ConnectAsync();
                            tcs.TrySetResult(result.success);
                        }
                        catch (Exception e)
                        {
                            tcs.TrySetException(e);
                        }
                    }).Start();
                    // Awaiting rethrows any exception from ConnectAsync, which then leaves this
                    // method with refreshLock released by the using block.
                    success = await tcs.Task;
                    Log.Debug("Connecting to bridge " + bridgeName + "; success: " + success);
                    if (success)
                    {
                        bridgeMap[key] = conn;
                        await SetBridgeCapabilities(conn);
                        return;
                    }
                    // A failed socket is disposed and not mapped; the next refresh of this bridge
                    // tries again.
                    DisposeBridgeConnection(conn);
                }
            }
        }

        /// <summary>
        /// Sends one setUiCapabilitiesCommand with dst "bridge". It lists the non-blank
        /// LocalInputToken of every device in the data model, not only this bridge's devices,
        /// together with the current session id.
        /// </summary>
        private async Task SetBridgeCapabilities(AsyncConnection target)
        {
            var capabilities = AppContext.DataModel.GetHomeDeviceList()
                .Where(d => !string.IsNullOrWhiteSpace(d.LocalInputToken))
                .Select(d => d.LocalInputToken);
            var json = BridgeUtil.CreateMessage(new JObject
            {
                { "type", "setUiCapabilitiesCommand" },
                { "capabilities", new JArray(capabilities) },
                { "sessionId", AppContext.CurrentSessionId },
            });
            await target.SendAsync(Util.SerializeObject(json), "bridge");
        }

        /// <summary>
        /// WebSocket link straight to a bridge on the LAN. ConnectAsync waits on
        /// connectionCompletion, which Ws_OnOpen resolves and Ws_OnError or Ws_OnClose faults.
        /// Messages and closes are passed through the platform dispatcher as AsyncConnection
        /// events.
        /// </summary>
        private class BridgeSocketConnection : AsyncConnection
        {
            private string URI { get; }
            private WebSocket ws;
            private string pfx;
            private string accessToken;
            private string crtChain;
            
            /// <summary>
            /// Created once in the constructor, so only the first open, error or close settles it;
            /// later TrySet calls have no effect.
            /// </summary>
            private TaskCompletionSource<WebSocket> connectionCompletion;

            #region Constructor

            public BridgeSocketConnection(string ip, int port, string pfx, string accessToken, string crtChain)
            {
                // Uses wss with the current session id in the query; the address is fixed at
                // construction.
                URI = $"wss://{ip}:{port}/dalvadex?sessionId={AppContext.CurrentSessionId}";
                this.pfx = pfx;
                this.accessToken = accessToken;
                this.crtChain = crtChain;
                connectionCompletion = new TaskCompletionSource<WebSocket>();
            }

            #endregion Constructor

            #region Public Methods

            /// <summary>
            /// Handlers are detached before Close, so a deliberate close raises no Ws_OnClose and
            /// therefore no Closed event. Clearing ws makes later sends log and drop.
            /// </summary>
            public override void Dispose()
            {
                if (ws != null)
                {
                    ws.OnOpen -= Ws_OnOpen;
                    ws.OnMessage -= Ws_OnMessage;
                    ws.OnClose -= Ws_OnClose;
                    ws.OnError -= Ws_OnError;
                    ws.Close(1000, "Disconnect called");
                }
                ws = null;
            }

            /// <summary>
            /// Sends synchronously and returns a finished task. With no socket the message is
            /// logged and dropped, and an InvalidOperationException from a socket that is no longer
            /// open is logged instead of thrown.
            /// </summary>
            public override Task SendAsync(string msg, string dst)
            {
                if (ws == null)
                {
                    Log.Error("Attempted to send msg to disconnected bridge websocket connection");
                    return Task.CompletedTask;
                }
                try
                {
                    ws.Send(msg);
                }
                catch (InvalidOperationException e)
                {
                    Log.Warning("Sent a message over a disconnected WS. This should not happen, but perhaps there was some sort of race condition. Message abandoned");
                    Util.LogEx(e);
                }
                return Task.CompletedTask;
            }

            #endregion Public Methods

            #region Internal Methods
            
            /// <summary>
            /// Builds a new WebSocket, attaches handlers and applies client-certificate TLS
            /// settings when both pfx and accessToken are present. Connect then blocks, and
            /// Ws_OnOpen or Ws_OnError settles connectionCompletion during it.
            /// </summary>
            internal override async Task<AsyncConnectionStatusArgs> ConnectAsync()
            {
                ws = new WebSocket(URI);
                ws.OnOpen += Ws_OnOpen;
                ws.OnMessage += Ws_OnMessage;
                ws.OnClose += Ws_OnClose;
                ws.OnError += Ws_OnError;

                // If the pfx is null, then we wanted an insecure bridge
                // connection. Otherwise, configure the SSL/TLS settings
                // to use our client certificate
                if (ws.IsSecure && !string.IsNullOrEmpty(pfx) && !string.IsNullOrEmpty(accessToken))
                {
                    // Restricts the link to TLS 1.2 and takes the client certificates, the
                    // certificate selection and the server validation from
                    // ClientServerAuthenticationDroid.
                    var serverAuth = new ClientServerAuthenticationDroid(pfx, accessToken, true, crtChain);
                    ws.SslConfiguration.ClientCertificates = serverAuth.ClientCertificates;
                    ws.SslConfiguration.EnabledSslProtocols = SslProtocols.Tls12;
                    ws.SslConfiguration.ClientCertificateSelectionCallback = serverAuth.ClientCertificateSelectionCallback;
                    ws.SslConfiguration.ServerCertificateValidationCallback = serverAuth.RemoteCertificateValidationCallback;
                }

                ws.Connect();

                try
                {
                    // A completion faulted by an error or close is logged here instead of thrown,
                    // so callers only see the success flag.
                    await connectionCompletion.Task;
                }
                catch (Exception e)
                {
                    Log.Information("Bridge Websocket failed to connect: " + e.Message);
                }

                // Success needs the open to have completed and ws to be still set; a close runs
                // Disconnect, which clears ws.
                var success = ws != null && connectionCompletion.Task.Status == TaskStatus.RanToCompletion
                              && !connectionCompletion.Task.IsFaulted && !connectionCompletion.Task.IsCanceled;

                return new AsyncConnectionStatusArgs {success = success};
            }
            
            private void Ws_OnOpen(object sender, EventArgs e)
            {
                connectionCompletion.TrySetResult(ws);
            }

            /// <summary>
            /// Faults the pending connect with the socket's exception, or with one built from the
            /// message if there is none. After an open this no longer changes the result, but the
            /// error is still logged.
            /// </summary>
            private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
            {
                if (e.Exception != null)
                {
                    connectionCompletion.TrySetException(e.Exception);
                }
                else
                {
                    connectionCompletion.TrySetException(
                        new Exception("Bridge Websocket Connection failed: " + e.Message));
                }

                Log.Warning("Bridge Websocket error: " + e.Message);
                if (e.Exception != null)
                    Util.LogEx(e.Exception);
            }

            /// <summary>
            /// Raises Closed through the platform dispatcher so Connection_Closed removes and
            /// disposes this connection, then releases the socket and faults any pending connect.
            /// </summary>
            private void Ws_OnClose(object sender, CloseEventArgs e)
            {
                AppContext.PlatformApp.Dispatch(() =>
                {
                    FireConnectionClosed(e.Code, e.Reason);
                });
                Disconnect();
                connectionCompletion.TrySetException(
                    new Exception("Bridge Websocket Connection closed: " + e.Reason));
            }

            /// <summary>
            /// Messages are raised through the platform dispatcher with an empty source.
            /// </summary>
            private void Ws_OnMessage(object sender, MessageEventArgs e)
            {
                AppContext.PlatformApp.Dispatch(() =>
                {
                    FireEvent("", e.Data);
                });
            }

            #endregion Internal Methods

            #region Virtual Methods

            /// <summary>
            /// Same as Dispose: detaches the socket handlers, closes with code 1000 and clears ws.
            /// </summary>
            public override void Disconnect()
            {
                Dispose();
            }

            #endregion Virtual Methods
        }

        #endregion Internal Methods

        #region Delegates

        /// <summary>
        /// Session proxy factory; it receives AppContext.LogoutToken and may return null, which
        /// ConnectSessionProxyAsync reports as failure.
        /// </summary>
        public delegate Task<AsyncConnection> CreateConnectionFn(CancellationToken ctoken);
        /// <summary>
        /// Started without awaiting after each successful session proxy connect, with the same
        /// token.
        /// </summary>
        public delegate Task HintReconnectEdgeFn(CancellationToken ctoken);

        #endregion
        
        #region Data Collection Change Handlers

        //A bridge was added, removed or changed, take the appropriate actions
        public async void ItemAdded(HomeBridge item, int index)
        {
            // As an async void handler, any exception from the refresh is not returned to the data
            // model that raised the event.
            await RefreshBridgeAsync(item.Name, item.OwnerName, scanTCS.Token);
        }

        /// <summary>
        /// A removed bridge loses its map entry; a socket connection is also disposed, while the
        /// shared connection is only unmapped.
        /// </summary>
        public void ItemRemoved(HomeBridge item, int index)
        {
            ClearBridgeConnection(item.Name, item.OwnerName);
        }

        public async void ItemReplaced(HomeBridge newItem, HomeBridge oldItem, int index)
        {
            await RefreshBridgeAsync(newItem.Name, newItem.OwnerName, scanTCS.Token);
        }

        /// <summary>
        /// A replaced bridge list triggers a full scan that is not awaited.
        /// </summary>
        public void CollectionSet(List<HomeBridge> items)
        {
            ScanAllBridges()
                .FireAndForget();

        }
        
        //A device was added, removed or changed, take the appropriate actions in case the device's bridge changed
        public async void ItemAdded(HomeDevice item, int index)
        {   //I assume that if a device gets added that may have modified its bridge, replace that does both is fine
            // Only a connected device can make its bridge need a connection, so others are
            // ignored; the refresh is keyed by the device's bridge name and owner.
            if (item.Connected)
            {
                await RefreshBridgeAsync(item.BridgeName, item.BridgeOwnerName, scanTCS.Token);
            }
        }

        /// <summary>
        /// The device's bridge is cleared only if no connected, locally executing device still uses
        /// it.
        /// </summary>
        public void ItemRemoved(HomeDevice item, int index)
        {
            ClearBridgeIfNoConnections(item.BridgeName, item.BridgeOwnerName);
        }

        public async void ItemReplaced(HomeDevice newItem, HomeDevice oldItem, int index)
        {
            if (newItem.Connected)
            {
                await RefreshBridgeAsync(newItem.BridgeName, newItem.BridgeOwnerName, scanTCS.Token);
            }
        }

        /// <summary>
        /// A replaced device list rescans every bridge, because any device's bridge may have
        /// changed.
        /// </summary>
        public void CollectionSet(List<HomeDevice> items)
        {
            ScanAllBridges()
                .FireAndForget();

        }
        
        #endregion Data Collection Change Handlers

        #region Bridge Management

        /// <summary>
        /// Detaches the handlers first, so the close raised by Disconnect does not re-enter
        /// Connection_Closed; null is ignored.
        /// </summary>
        private void DisposeBridgeConnection(AsyncConnection conn)
        {
            if (conn != null)
            {
                conn.Closed -= Connection_Closed;
                conn.EventReceived -= Connection_EventReceived;
                conn.Disconnect();
                conn.Dispose();
            }
        }

        /// <summary>
        /// True when at least one device on the bridge is both connected and executing locally;
        /// these are the devices SendAsync may route over the bridge.
        /// </summary>
        private bool BridgeHasConnections(string bridgeName, string bridgeOwnerName) => CloudCache.GetHomeDeviceList()
            .Where(d => d.BridgeName == bridgeName && d.BridgeOwnerName == bridgeOwnerName && d.Connected && d.LocallyExecuting)
            .Count() > 0;

        private void ClearBridgeIfNoConnections(string bridgeName, string bridgeOwnerName)
        {
            if (!BridgeHasConnections(bridgeName, bridgeOwnerName))
            {
                ClearBridgeConnection(bridgeName, bridgeOwnerName);
            }
        }

        //Do gc of bridge map
        private void ClearBridgeConnection(string bridgeName, string bridgeOwnerName)
        {
            var key = new HomeObjectKey(bridgeName, bridgeOwnerName);
            if (!bridgeMap.TryGetValue(key, out var conn))
                return;

            // Only socket connections are disposed here; the shared BridgeAsyncConnection belongs
            // to the bridgeConnection field and is just unmapped.
            if (!(conn is BridgeAsyncConnection))
            {
                DisposeBridgeConnection(conn);
            }
            Log.Debug("Bridge has no connections, closing " + bridgeName);
            bridgeMap.TryRemove(key, out conn);
        }

        /// <summary>
        /// Sends over the bridge's mapped connection with dst "bridge" after marking the message as
        /// local input. With no entry, or a connection of another type, it goes to the session
        /// proxy with dst "cloud", whereas SendAsync's own fallback keeps the caller's dst.
        /// </summary>
        private async Task RouteMessageAsync(string bridgeName, string bridgeOwnerName, JObject msg)
        {
            var key = new HomeObjectKey(bridgeName, bridgeOwnerName);
            if (!bridgeMap.TryGetValue(key, out var conn))
            {
                //Just in case the important part is that it went over the websocket
                await sessionProxyConnection.SendAsync(Util.SerializeObject(msg), "cloud");
                return;
            }

            if (conn is BridgeSocketConnection)
            {
                AddLocalInputParams(msg);
                await ((BridgeSocketConnection)conn).SendAsync(Util.SerializeObject(msg), "bridge");
                return;
            }
            else if (conn is BridgeAsyncConnection) //These connections require the input to be seen as local
            {
                AddLocalInputParams(msg);
                await ((BridgeAsyncConnection)conn).SendAsync(Util.SerializeObject(msg), "bridge");
                return;
            }
            //Should never happen
            await sessionProxyConnection.SendAsync(Util.SerializeObject(msg), "cloud");
        }

        /// <summary>
        /// Changes the message in place, so the caller's JObject keeps the new format and src
        /// afterwards.
        /// </summary>
        private void AddLocalInputParams(JObject msg)
        {
            //Pretend to the bridge that the message came from a local device to bypass validation
            msg["format"] = 1;
            msg["src"] = $"dalvadex.{AppContext.LocalDataModel.Session.Id}";
        }
        
        /// <summary>
        /// Wires the new socket into the same close and message handlers as the other connections
        /// before it connects.
        /// </summary>
        private BridgeSocketConnection CreateBridgeConnection(HomeBridge bridge, string pfx, string accessToken, string crtChain)
        {
            var connection = new BridgeSocketConnection(bridge.PrivateIp, bridge.LocalInputPort, pfx, accessToken, crtChain);
            connection.EventReceived += Connection_EventReceived;
            connection.Closed += Connection_Closed;
            return connection;
        }
        #endregion Bridge Management
    }
}
