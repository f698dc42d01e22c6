using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using LanriLio.Util;

// Wrapper for a UDP/IP socket that can send and receive messages: Use this in your code instead of .NET's "weird" UdpClient class.
// Listening or multicasting can be turned on and off at any time. Handling threads responsible for it.
internal class MulticastUdpClient {
    // Constructor.
    public MulticastUdpClient() {
        m_cbksMutex = new AsyncLock();
        m_multicastHolder = WifiMulticastHolder.Instance;
    }

    // Event when receiving.
    public event EventHandler<UdpReceiveResult> Received;
    // Event when not able to receive anymore
    public event EventHandler<Exception> ConnectionLost;

    // Flag to indicate if this instance is started and ready to send and receive.
    public bool IsOpen {
        // Set to true only at the end of StartAsync and to false only at the end of StopAsync,
        // both under the lock.
        get { return m_started; }
        private set {
            m_started = value;
        }
    }

    // Flag to indicate UDP Broadcast is enabled. Can be set before or while in use.
    public bool EnableBroadcast {
        get { return m_enableBroadcast; }
        // Only read by StartAsync, so a change made while open applies on the next start.
        set { m_enableBroadcast = value; }
    }

    // Flag to indicate that address/port can be used (ref) by multiple processes - and that this class will get all packets addressed to local endpoint while joined a multicast group
    public bool AllowAddressReuse {
        get { return m_reuseSocket; }
        set { m_reuseSocket = value; }
    }

    // Where we are listening, or null if not available.
    public IPEndPoint LocalIPEndPoint {
        // Null before the first start; after a stop it still holds the closed client, so the
        // result should not be relied on.
        get { return m_udpClient?.Client?.LocalEndPoint as IPEndPoint; }
    }

    // Configured local endpoint.
    private IPEndPoint BoundEndPoint {
        get { return m_localEndPoint; }
    }

    // Start socket. Specify your local address and port for "binding". (Note: All our messages will be received only on this address/port, so if you need to send and receive on a different port, create 2 instances of this class.) See StopAsync(), m_udpClient
    public async Task StartAsync(IPEndPoint localEndPoint) {
        // Prevent paralel execution.
        using (await m_cbksMutex.LockAsync()) {
            // Is it already started?
            if (IsOpen)
                return;

            // Use Asynclib to create a two-way async pipeline between sender and receiver classes.
            m_queue = new AsyncCollection<UdpReceiveResult>(new ConcurrentQueue<UdpReceiveResult>());

            // Create Tokens to tell loops to end.
            m_cancelTokenReceive = new CancellationTokenSource();
            m_cancelTokenDispatch = new CancellationTokenSource();

            // Create UDP client instance. Do not leak Sockets. (for mono's UDP native call!) Async version is implemented.
            m_udpClient = new UdpClient {
                MulticastLoopback = false,
                EnableBroadcast = m_enableBroadcast,
            };
            // Exclusive use and ReuseAddress must be set before Bind to take effect, so they
            // follow the reuse flag at the moment of starting; changing AllowAddressReuse later
            // affects only the next start.
            m_udpClient.Client.ExclusiveAddressUse = !m_reuseSocket;
            m_udpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, AllowAddressReuse);
            m_udpClient.Client.Bind(localEndPoint);

            // Run two async loops to read and process receptions asynchronously and in parallel. Note: Client.Receive is NOT symmetric!
            m_receiveTask = ReceiveUDPLoop(m_cancelTokenReceive.Token);
            // Both loops are started before IsOpen is set, while the lock is still held, so no
            // send or join can run before the loops exist.
            m_dispatchTask = DispatchUDPLoop(m_cancelTokenDispatch.Token);

            // All good to go.
            IsOpen = true;
        }
    }

    // Stop communication. Allowing to start again and reusing this object.
    public async Task StopAsync() {
        // Prevent paralel execution.
        using (await m_cbksMutex.LockAsync()) {
            // Do not leak Sockets. (for mono's UDP native call!)
            if (IsOpen) {
                // Give up the multicast permission held for this instance.
                m_multicastHolder.Release(this);

                // Tell tasks to end.
                m_cancelTokenReceive.Cancel();
                m_cancelTokenDispatch.Cancel();

                // The order seems to matter (e.g., Unix "Exception unordered_map::at: key not found" on Close())
                m_udpClient.Close();
                // Closing the socket first makes the pending ReceiveAsync end with
                // ObjectDisposedException, so the receive loop can see the cancelled token and
                // exit; awaiting the task before closing would wait for a datagram that may never
                // arrive.
                await m_receiveTask;

                // The dispatch loop ends because TakeAsync observes its cancelled token, so it
                // needs no datagram to finish.
                await m_dispatchTask;

                // Prepare variables to allow this object to be started again.
                m_cancelTokenReceive.Dispose();
                m_cancelTokenDispatch.Dispose();

                // StartAsync creates a fresh queue, so dropping it here discards datagrams that
                // were received but not dispatched before the stop.
                m_queue = null;
                IsOpen = false;
            }
        }
    }

    // Thread to receive UDP messages. All exceptions are caught.
    async Task ReceiveUDPLoop(CancellationToken cancelToken) {
        // The token is checked only between iterations, so a cancel takes effect once the pending
        // ReceiveAsync or AddAsync returns or throws.
        while (!cancelToken.IsCancellationRequested) {
            try {
                var result = await m_udpClient.ReceiveAsync();
                await m_queue.AddAsync(result, cancelToken);
            } catch (ObjectDisposedException) {
                // The socket was closed while stopping.
            } catch (OperationCanceledException) {
                // Stopping was requested.
            } catch (Exception ex) {
                // Socket failures can arrive wrapped, so the inner exception is logged and
                // reported when present.
                if (ex.InnerException != null)
                    ex = ex.InnerException;
                s_logger.Error("Receive Socket exception on local address {0}: {1}: {2}", this.LocalIPEndPoint, ex.GetType(), ex.Message);
                // The loop keeps running after this, so a socket that keeps failing raises
                // ConnectionLost again on every iteration until stopped.
                ConnectionLost?.Invoke(this, ex);
            }
        }
    }

    // Thread to dispatch the async pipeline and send to event consumer. All exceptions are caught.
    async Task DispatchUDPLoop(CancellationToken cancelToken) {
        // Respect terminate request from the outside
        while (!cancelToken.IsCancellationRequested) {
            try {
                // Await to dispatch packages that were received by the consumer.
                var result = await m_queue.TakeAsync(cancelToken);

                // Notify delegates.
                this.Received?.Invoke(this, result);
            } catch (OperationCanceledException) {
            }
            // Ignore these.
            catch (Exception ex) {
                // A handler exception is logged and the loop goes on with the next datagram, so
                // one faulty subscriber does not stop delivery.
                s_logger.Error("Dispatch Socket exception: " + ex);
            }
        }
    }

    // Async send a message to an endpoint.
    public async Task<int> SendAsync(byte[] message, string endpoint, int port) {
        // Prevent ongoing StartAsync() or StopAsync().
        // This can be relatively slow, depending on how many threads are running.
        using (await m_cbksMutex.LockAsync()) {
            // Calls made before StartAsync or after StopAsync throw InvalidOperationException
            // rather than touching a closed or missing socket.
            ThrowIfNotOpen();
            // Note: Async is replacing explicit Begin/End methods.
            return await m_udpClient.SendAsync(message, message.Length, endpoint, port);
        }
    }

    // Async join a multicast group and allow inbound sender address filtering.
    public async Task JoinGroupAsync(IPAddress multicastAddr) {
        // See above.
        using (await m_cbksMutex.LockAsync()) {
            ThrowIfNotOpen();
            m_udpClient.JoinMulticastGroup(multicastAddr);
            // The permission is acquired only after the join succeeds, so a failed join holds
            // nothing; StopAsync releases it for this instance whether or not a group was joined.
            m_multicastHolder.Acquire(this);
        }
    }

    // Join a multicast group on a specific network interface and allow inbound sender address filtering.
    public async Task JoinGroupAsync(IPAddress multicastAddr, IPAddress assignedNetworkInterface) {
        // See above.
        using (await m_cbksMutex.LockAsync()) {
            ThrowIfNotOpen();
            m_udpClient.JoinMulticastGroup(multicastAddr, assignedNetworkInterface);
            m_multicastHolder.Acquire(this);
        }
    }

    // Async leave a multicast group.
    public async Task LeaveGroupAsync(IPAddress multicastAddr) {
        // See above.
        using (await m_cbksMutex.LockAsync()) {
            ThrowIfNotOpen();
            // Leaving a group does not release the multicast permission; it stays held until
            // StopAsync.
            m_udpClient.DropMulticastGroup(multicastAddr);
        }
    }

    // Leave a multicast group on a specific network interface.
    public async Task LeaveGroupAsync(IPAddress multicastAddr, IPAddress assignedNetworkInterface) {
        // See above.
        using (await m_cbksMutex.LockAsync()) {
            ThrowIfNotOpen();
            var option = new MulticastOption(multicastAddr, assignedNetworkInterface);
            m_udpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.IP, SocketOptionName.DropMembership, option);
        }
    }

    // Sanity check.
    void ThrowIfNotOpen() {
        if (!IsOpen) {
            // Also thrown after StopAsync, since the same instance can be started again.
            throw new InvalidOperationException("Please call " + nameof(StartAsync) + "() first.");
        }
    }

    private readonly AsyncLock m_cbksMutex;

    private WifiMulticastHolder m_multicastHolder;

    private readonly IPEndPoint m_localEndPoint;

    private UdpClient m_udpClient;

    private AsyncCollection<UdpReceiveResult> m_queue;

    private Task m_receiveTask;

    private Task m_dispatchTask;

    private CancellationTokenSource m_cancelTokenReceive;

    private CancellationTokenSource m_cancelTokenDispatch;

    private bool m_started;

    private bool m_enableBroadcast;

    private bool m_reuseSocket;

    private static readonly Logger s_logger = Logger.GetInstance("UdpCommunicator", "Udp");
}
