/*
 * Listens for SSDP multicast traffic and runs multicast searches that build a tree of pages from
 * fetched description documents. StartAsync creates the listener list and starts one receive loop
 * per address through PrepareIpBroadcast, and each loop reopens its socket after failures until
 * its token is cancelled. A network change tears down all sockets and rebuilds them under
 * startLock, the same lock that guards start and stop, and a null sockets field means stopped.
 * Parsed search requests and notifications pass a regex filter before being raised as events.
 * RequestPagesAsync clears the device map under scanLock, then AddPage walks each fetched
 * description and raises PageFound once per new identifier.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using LanriLio.Util;
using Nito.AsyncEx;

internal sealed class PageListener {
    #region fields

    static readonly Logger Log = Logger.GetInstance(ResourceStrings.Lookup(17857), ResourceStrings.Lookup(7670));

    // Delay before another attempt to open a listener socket that could not be opened.
    static readonly TimeSpan MULTICAST_PATIENCE = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Supplies the CatalogClient for an identifier the first time AddPage sees it.
    /// </summary>
    private ResourceCache cache;

    /// <summary>
    /// Serializes RequestPagesAsync calls, so one search clearing devices cannot interleave with
    /// another search still adding to it.
    /// </summary>
    private readonly AsyncLock scanLock = new AsyncLock();

    // List <> where UdpClients for multicast listening are stored.
    private List<ListenerState> sockets;

    /// <summary>
    /// Shared by every receive loop started by Listen.
    /// </summary>
    private SsdpMessageParser parser;

    /// <summary>
    /// Its ServiceDiscovered event drives OnNetworksChanged, and is subscribed only between
    /// StartAsync and StopAsync.
    /// </summary>
    private IServiceDiscoverySession networkMonitor;

    // Maps the identifier of a page to its client.
    private ConcurrentDictionary<string, CatalogClient> devices = new ConcurrentDictionary<string, CatalogClient>();

    /// <summary>
    /// Guards the switch of sockets between null (stopped) and a list (running); StartAsync,
    /// StopAsync and OnNetworksChanged all hold it.
    /// </summary>
    private readonly AsyncLock startLock = new AsyncLock();

    /// <summary>
    /// IsAccepted treats one particular pattern text as accept-all instead of matching it.
    /// </summary>
    private readonly Regex miscTargetDeviceRegex = new Regex(ResourceStrings.Lookup(17523));

    #endregion

    #region constructors/destructors

    public PageListener(ResourceCache cache) {
        this.cache = cache;
        this.parser = new SsdpMessageParser();
        this.networkMonitor = NetworkMonitor2.NetworkMonitorFactory.Create();
    }

    #endregion

    #region ip

    /// <summary>
    /// Creates one ListenerState per address. The only address here is IPAddress.Any, so a single
    /// loop covers all interfaces. sockets must be non-null, which both callers check under
    /// startLock.
    /// </summary>
    private void PrepareIpBroadcast() {
        var addresses = new IPAddress[] { IPAddress.Any };

        foreach (var addr in addresses) {
            var joinState = new ListenerState {
                Address = addr,
            };

            joinState.Cancellation = new CancellationTokenSource();
            // Listen reads this token copy rather than the source, which CleanupSockets disposes.
            joinState.Token = joinState.Cancellation.Token;
            sockets.Add(joinState);

            // Listen is not awaited; its task runs in the background until the token is cancelled.
            joinState.Listener = Listen(joinState);
        }
    }

    #endregion

    #region cleanup

    /// <summary>
    /// For each state, takes its Gate so cancelling and closing cannot race Listen opening or
    /// closing Client. Cancelling before Close lets Listen treat the resulting
    /// ObjectDisposedException from ReceiveAsync as a normal exit.
    /// </summary>
    private async Task CleanupSockets() {
        foreach (var socket in sockets) {
            using (await socket.Gate.LockAsync()) {
                socket.Cancellation.Cancel();
                socket.Cancellation.Dispose();

                socket.Client?.Close();
            }
        }

        // The list stays non-null; StopAsync sets it to null, while OnNetworksChanged refills it.
        sockets.Clear();
    }

    /// <summary>
    /// Exceptions are caught and logged because an async void method would otherwise let them
    /// escape with no awaiting caller.
    /// </summary>
    private async void OnNetworksChanged(object sender, NetworksChangedArgs e) {
        try {
            using (await startLock.LockAsync()) {
                // A change arriving after StopAsync finds sockets null and does nothing.
                if (sockets == null) {
                    return;
                }

                await CleanupSockets();
                PrepareIpBroadcast();
            }

            // Raised after startLock is released, once the new loops have been started.
            ListenersReset?.Invoke(this, EventArgs.Empty);
        } catch (Exception ex) {
            Log.Error(ResourceStrings.Lookup(1938) + ex);
        }
    }

    #endregion

    #region events

    public event EventHandler<PageFoundEventArgs> PageFound;

    public event EventHandler ListenersReset;

    public event EventHandler<ResponseEventArgs> ResponseReceived;

    public event EventHandler<NoticeEventArgs> NoticeReceived;

    #endregion

    #region start/stop

    // Starts watching the networks and listening.
    public async Task StartAsync() {
        using (await startLock.LockAsync()) {
            if (sockets != null) { return; }

            networkMonitor.StartSearch();
            networkMonitor.ServiceDiscovered += OnNetworksChanged;
            sockets = new List<ListenerState>();
            PrepareIpBroadcast();
        }
    }

    public async Task StopAsync() {
        using (await startLock.LockAsync()) {
            if (sockets == null) {
                return;
            }

            networkMonitor.StopSearch();
            networkMonitor.ServiceDiscovered -= OnNetworksChanged;
            await CleanupSockets();
            sockets = null;
        }
    }

    #endregion

    #region discovery

    /// <summary>
    /// Reads the id and type child elements, qualified by document.E. Only an id missing from
    /// devices gets a client from the cache, which is updated, reloaded, stored and announced
    /// through PageFound with the response as sender. Children are walked even when the parent was
    /// already known, so nested pages are still found. For example, root A listing child B raises
    /// PageFound for A, then recurses for B with parentId set to A's id.
    /// </summary>
    private void AddPage(MulticastDiscovery.ResponseReceivedEventArgs response, XElement element, string parentId, RemoteDocument document, Uri location) {
        string id = element.Element(document.E + ResourceStrings.Lookup(17829)).Value;
        string type = element.Element(document.E + ResourceStrings.Lookup(17833)).Value;

        bool isNew = !devices.TryGetValue(id, out CatalogClient page);

        if (isNew) {
            page = cache.GetOrCreate(id, location, document, element, parentId, type);
            page.Location = location;
            page.Document = document;
            page.Reload();

            devices[id] = page;

            // raise events
            PageFound?.Invoke(response, new PageFoundEventArgs { Page = page, Source = response });
        }

        XElement children = element.Element(document.E + ResourceStrings.Lookup(17882));
        if (children != null) {
            foreach (XElement child in children.Elements()) {
                AddPage(response, child, id, document, location);
            }
        }
    }

    // Handles an answer to our multicast search.
    private async void OnResponseReceived(object sender, MulticastDiscovery.ResponseReceivedEventArgs e) {
        try {
            // Stops unless this header equals the expected value exactly, including when the
            // lookup yields null.
            if (!(e.Headers[ResourceStrings.Lookup(16612)] == ResourceStrings.Lookup(17700))) {
                return;
            }

            string location = e.Headers[ResourceStrings.Lookup(16619)];

            // A bad location or a failed fetch is swallowed for this response only; the outer
            // catch logs only errors from reading the headers.
            try {
                var uri = new Uri(location);
                var document = new RemoteDocument(uri);
                await document.FetchAsync(null);

                AddPage(e, document.Root, null, document, uri);
            } catch (Exception) {
            }
        } catch (Exception ex) {
            Log.Error(ResourceStrings.Lookup(17748) + ex);
        }
    }

    #endregion

    #region utility Methods

    // Checks whether the given packet passes the configured filter.
    private bool IsAccepted(SsdpPacket packet) {
        // A null regex, or a pattern whose text equals the looked-up value, accepts every packet;
        // otherwise NotificationType must match.
        if (miscTargetDeviceRegex == null || miscTargetDeviceRegex.ToString() == ResourceStrings.Lookup(17810)) {
            return true;
        }
        return miscTargetDeviceRegex.IsMatch(packet.NotificationType);
    }

    private void OnSearchRequest(IPEndPoint endPoint, SsdpSearchRequest request) {
        if (IsAccepted(request)) {
            // Only the request's Host is forwarded as the event message.
            ResponseReceived?.Invoke(this, new ResponseEventArgs { Message = request.Host });
        }
    }

    private void OnNotification(IPEndPoint endPoint, SsdpNotification notification) {
        if (IsAccepted(notification)) {
            NoticeReceived?.Invoke(this, new NoticeEventArgs { Message = notification.Host });
        }
    }

    // Opens a UDP socket that has joined the multicast group on the given address.
    private UdpClient JoinMulticast(IPAddress address) {
        UdpClient udpListener = null;

        try {
            udpListener = new UdpClient();
            // Limits how many router hops the multicast packets may cross.
            udpListener.Ttl = 4;
            // Address reuse is set before Bind so other sockets can share the same multicast port.
            udpListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udpListener.JoinMulticastGroup(SsdpConstants.MulticastAddress, address);
            udpListener.ExclusiveAddressUse = false;

            udpListener.MulticastLoopback = false;
            udpListener.Client.Bind(new IPEndPoint(address, SsdpConstants.Port));

            return udpListener;
        } catch (Exception ex) {
            // Any failure is logged, the partly set-up socket is closed, and null tells Listen to
            // wait and retry.
            Log.Debug(ResourceStrings.Lookup(17819), address, ex.Message);

            if (udpListener != null) {
                try {
                    udpListener.Close();
                } catch (SocketException) {
                    // might happen if the socket is still being processed somewhere
                }
            }

            return null;
        }
    }

    /// <summary>
    /// The outer loop opens a socket under Gate, retrying every MULTICAST_PATIENCE until it
    /// succeeds or is cancelled. The inner loop receives, parses and dispatches datagrams. A socket
    /// error or other error raises ListenersReset and breaks out so the socket is closed and
    /// reopened. An ObjectDisposedException ends the task only when cancelled, and is rethrown
    /// otherwise.
    /// </summary>
    private async Task Listen(ListenerState state) {
        while (!state.Token.IsCancellationRequested) {
            using (await state.Gate.LockAsync()) {
                state.Client = JoinMulticast(state.Address);
                if (state.Client == null) {
                    try {
                        // Cancellation during the wait is swallowed; the loop condition then sees
                        // it and exits.
                        await Task.Delay(MULTICAST_PATIENCE, state.Token);
                    } catch (TaskCanceledException) {
                    }
                    continue;
                }
            }

            Log.Info(ResourceStrings.Lookup(17907) + state.Address);

            while (!state.Token.IsCancellationRequested) {
                try {
                    var response = await state.Client.ReceiveAsync();

                    // Datagrams the parser cannot read are skipped.
                    SsdpMessage message = parser.TryParse(response.Buffer);
                    if (message == null) {
                        continue;
                    }

                    if (message is SsdpSearchRequest) {
                        OnSearchRequest(response.RemoteEndPoint, message as SsdpSearchRequest);
                    } else if (message is SsdpNotification) {
                        OnNotification(response.RemoteEndPoint, message as SsdpNotification);
                    }
                } catch (ObjectDisposedException) {
                    if (state.Token.IsCancellationRequested) {
                        // ignore if cancelled; socket has normally closed here.
                        return;
                    } else {
                        throw;
                    }
                } catch (SocketException ex) {
                    Log.Debug(ResourceStrings.Lookup(17901), state.Address, ex.ErrorCode);
                    ListenersReset?.Invoke(this, EventArgs.Empty);
                    break;
                } catch (Exception ex) {
                    Log.Debug(ResourceStrings.Lookup(17713), ex.Message);
                    ListenersReset?.Invoke(this, EventArgs.Empty);
                    break;
                }
            }

            // On cancellation CleanupSockets has already closed the client, so the loop leaves
            // without touching it.
            if (state.Token.IsCancellationRequested) {
                break;
            }

            // Closes under Gate so it cannot race CleanupSockets; the outer loop then opens a
            // fresh socket.
            using (await state.Gate.LockAsync()) {
                state.Client?.Close();
                state.Client = null;
            }
        }
    }

    /// <summary>
    /// Depth-first search through the same child list element AddPage uses, returning true at the
    /// first matching id.
    /// </summary>
    private static bool ContainsId(XElement element, RemoteDocument document, string id) {
        if (element.Element(document.E + ResourceStrings.Lookup(17829)).Value == id) {
            return true;
        }

        XElement children = element.Element(document.E + ResourceStrings.Lookup(17882));
        if (children != null) {
            foreach (XElement child in children.Elements()) {
                if (ContainsId(child, document, id)) {
                    return true;
                }
            }
        }
        return false;
    }

    private static bool ContainsId(RemoteDocument document, string id) {
        return ContainsId(document.Root, document, id);
    }

    // Fetches the description of the given page again and returns whether it still lists the page.
    public static async Task<bool> TryRefreshAsync(CatalogClient page, TimeSpan timeout) {
        // Any failure is logged and reported as false, the same result as the page no longer being
        // listed.
        bool result = false;
        try {
            var document = new RemoteDocument(page.Location);
            await document.FetchAsync(timeout);
            result = ContainsId(document, page.Id);
        } catch (Exception ex) {
            Log.Info(ResourceStrings.Lookup(17779), page.Id, ExceptionExtensions.FullMessage(ex));
        }
        return result;
    }

    #endregion

    #region probing

    // Sends a multicast search and collects the answering pages.
    public async Task RequestPagesAsync(string target, int count, TimeSpan timeout, CancellationToken ct) {
        try {
            // Waiting for the lock also observes ct.
            using (await scanLock.LockAsync(ct)) {
                // reset list of devices
                devices.Clear();

                var discovery = new MulticastDiscovery();
                // A fresh discovery per call; its responses flow into OnResponseReceived and then
                // AddPage.
                discovery.ResponseReceived += OnResponseReceived;
                await discovery.SearchAsync(target, count, timeout, ct);
            }
        } catch (OperationCanceledException) {
        }
    }

    #endregion

    /// <summary>
    /// Source is the same object passed as sender when PageFound is raised.
    /// </summary>
    internal class PageFoundEventArgs {
        public CatalogClient Page;
        public MulticastDiscovery.ResponseReceivedEventArgs Source;
    }

    internal class ResponseEventArgs {
        public string Message;
    }

    internal class NoticeEventArgs {
        public string Message;
    }

    /// <summary>
    /// Gate serializes changes to Client between Listen and CleanupSockets; Token is a copy of
    /// Cancellation's token.
    /// </summary>
    private class ListenerState {
        public UdpClient Client;
        public IPAddress Address;
        public CancellationTokenSource Cancellation;
        public CancellationToken Token;
        public Task Listener;
        public readonly AsyncLock Gate = new AsyncLock();
    }
}
