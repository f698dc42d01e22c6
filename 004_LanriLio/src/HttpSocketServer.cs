/*
 * Runs a TCP listener that accepts sockets and gives each one its own background task, which reads
 * bytes into an HttpParser and re-raises the parser's events as this server's events. StartAsync,
 * StopAsync and the accept loop's exit change the running flag only while holding one async lock,
 * so start and stop don't interleave. Client tasks are kept in a concurrent set. StopAsync can
 * then cancel the shared token, stop the listener, wait for the accept loop and every tracked
 * client task, and dispose the token source.
 */
using LanriLio.Util;
using Nito.AsyncEx;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

class HttpSocketServer
{
    private static readonly Logger _logger = Logger.GetInstance("TcpListenerService", "com.dorridor.wifipower");
    public TcpListener Listener;
    readonly int _port;
    /// <summary>
    /// Task of the accept loop started by StartAsync and never awaited there; StopAsync awaits it
    /// after releasing the lock.
    /// </summary>
    Task ResponseTask;
    /// <summary>
    /// Written only under the lock, but the accept loop also reads it without the lock to decide
    /// whether an accept failure is worth a warning.
    /// </summary>
    bool responseRunning = false;
    /// <summary>
    /// Created anew on each start and disposed and nulled after a failed start or a stop; client
    /// tasks read its Token on every pass of their read loop.
    /// </summary>
    System.Threading.CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// Used as a concurrent set: keys are client tasks, and the byte value is never read.
    /// </summary>
    ConcurrentDictionary<Task, byte> connectedClients = new ConcurrentDictionary<Task, byte>();
    /// <summary>
    /// Nito.AsyncEx lock that can be held across awaits; it is not reentrant.
    /// </summary>
    readonly AsyncLock wifiPowerClientMutex = new AsyncLock();

    /// <summary>
    /// Raised on the client's thread-pool task, from the parser's MessageBegin event; DataReceived
    /// comes from RequestLineComplete and ClientConnected from MessageComplete.
    /// </summary>
    public event EventHandler<HttpParser.EventArgs2<SlotIndex>> SlotReceived;

    public event EventHandler<HttpParser.EventArgs2<Tuple<SlotIndex, string>>> DataReceived;

    public event EventHandler<HttpParser.EventArgs2<HttpMessage>> ClientConnected;

    public int Port
    {
        get
        {
            return _port;
        }
    }

    /// <summary>
    /// With port 0 the OS picks a free port; Port still returns 0, and only the accept loop's log
    /// shows the bound port.
    /// </summary>
    public HttpSocketServer(int port = 0)
    {
        _port = port;
    }
    /// <summary>
    /// Starts the Listener.
    /// </summary>
    /// <returns>A boolean signifying response</returns>
    public async Task<bool> StartAsync()
    {
        // A call while already running returns true without opening a second listener.
        using (await wifiPowerClientMutex.LockAsync())
        {
            if (!responseRunning)
            {
                responseRunning = true;
                try
                {
                    Listener = new TcpListener(System.Net.IPAddress.Any, Port);
                    Listener.Server.NoDelay = true;
                    _cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    Listener.Start();
                    ResponseTask = AcceptLoopAsync();
                }
                catch (Exception ex)
                {
                    _logger.Error("Error connecting status server", ex);
                    // Start failed, so the flag is reset and false is returned to the caller.
                    responseRunning = false;
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
                return responseRunning;
            }
            return true;
        }
    }

    /// <summary>
    /// Stops the listener from responding.
    /// </summary>
    public async Task StopAsync()
    {
        using (await wifiPowerClientMutex.LockAsync())
        {
            if (!responseRunning)
            {
                return;
            }
            responseRunning = false;
            // Cancel comes before Stop so that client tasks see the token and the close callbacks
            // wake any socket blocked in Receive; Stop then makes the pending accept throw, which
            // ends the loop.
            _cancellationTokenSource.Cancel();
            try
            {
                Listener.Stop();
            }
            catch (SocketException)
            {
            }
        }
        //wait for this specific Task to finish
        await ResponseTask;
        // The waits run after the lock is released because the accept loop's exit and
        // ResponseFinished take the same non-reentrant lock. The keys are copied to an array so
        // WhenAll gets a fixed snapshot.
        Task[] copy = new Task[connectedClients.Keys.Count];
        connectedClients.Keys.CopyTo(copy, 0);
        try
        {
            // If a client task faulted or ended canceled, this await throws, but the finally block
            // still clears the set and disposes the token source.
            await Task.WhenAll(copy);
        }
        finally
        {
            connectedClients.Clear();

            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
        }
    }

    public async Task AcceptLoopAsync()
    {
        Listener.Start();
        // Logs the port actually bound, which differs from Port when 0 was passed.
        _logger.Debug("TCPListenService: Started at port", ((IPEndPoint)Listener.LocalEndpoint).Port);
        while (true)
        {
            Socket currSocket = null;
            try
            {
                // Any accept error, including the one caused by Listener.Stop, ends the loop.
                currSocket = await Listener.AcceptSocketAsync();
            }
            catch (Exception ex)
            {
                if (responseRunning)
                {
                    _logger.Warning("Error accepting client.", ex);
                }
                break;
            }

            // Passing the token means a client task still queued when cancellation happens is
            // never run.
            var task = Task.Run(() =>
            {
                var parser = new HttpParser(currSocket, HttpParser.MessageKind.Kind0);
                parser.MessageComplete += OnClientConnected;
                parser.MessageBegin += OnSlotReceived;
                parser.RequestLineComplete += OnDataReceived;

                // Starts at 1024 bytes and grows to the queued byte count when more is waiting; it
                // never shrinks.
                byte[] buffer = new byte[1024];
                int recv = 0;
                do
                {
                    // Cancellation is checked once per pass, before each Receive; a stop during a
                    // Receive closes the socket, which ends the blocked read.
                    CancellationToken cancellationToken = _cancellationTokenSource.Token;
                    if (cancellationToken.IsCancellationRequested)
                    {
                        _logger.Debug("Shutting down device connected on port");
                        try
                        {
                            currSocket.Shutdown(SocketShutdown.Both);
                            currSocket.Close();
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug("Exception shutting down currSocket", ex);
                        }
                        throw new OperationCanceledException(_cancellationTokenSource.Token);
                    }
                    try
                    {
                        if (currSocket.Available > 0)
                        {
                            if (buffer.Length < currSocket.Available)
                            {
                                buffer = new byte[currSocket.Available];
                            }
                        }
                        // The registration closes the socket if cancellation arrives during the
                        // blocking Receive, making it throw; disposing it afterwards keeps the
                        // callback from firing outside this call.
                        using (cancellationToken.Register(() => currSocket.Close()))
                        {
                            recv = currSocket.Receive(buffer, buffer.Length, SocketFlags.None);
                        }
                    }
                    catch (Exception)
                    {
                        // A receive error ends the task normally after closing the socket,
                        // including the error caused by a cancel-triggered close.
                        if (currSocket.Connected)
                        {
                            try
                            {
                                currSocket.Shutdown(SocketShutdown.Both);
                                currSocket.Close();
                            }
                            catch (Exception ex1)
                            {
                                _logger.Debug("Exception shutting down currSocket", ex1);
                            }
                        }
                        return;
                    }

                    if (0 > recv)
                    {
                        if (currSocket.Connected)
                        {
                            try
                            {
                                currSocket.Shutdown(SocketShutdown.Both);
                                currSocket.Close();
                            }
                            catch (Exception ex)
                            {
                                _logger.Debug("Exception shutting down currSocket", ex);
                            }
                        }
                        return;
                    }
                    // Parse returns how many bytes it consumed. If it took fewer than were
                    // received, or none, the socket is closed, and the loop ends because Connected
                    // turns false. For example, 300 bytes received and 120 consumed closes the
                    // connection.
                    var response = parser.Parse(buffer, recv);
                    if (response != recv || response == 0)
                    {
                        if (currSocket.Connected)
                        {
                            try
                            {
                                currSocket.Shutdown(SocketShutdown.Both);
                                currSocket.Close();
                            }
                            catch (Exception ex)
                            {
                                _logger.Debug("Exception shutting down currSocket", ex);
                            }
                        }
                    }
                }
                while (currSocket.Connected && recv > 0);
            }, _cancellationTokenSource.Token);
            // The task is tracked only after it has started, so StopAsync may miss a client
            // accepted during shutdown.
            connectedClients.TryAdd(task, 0);
            // ResponseFinished runs once the client task ends, whether it completed, faulted or
            // was canceled.
            TaskExtensions2.ObserveExceptions(task.ContinueWith(ResponseFinished), true);
        }

        // Reached once accept fails. If the loop ended on its own rather than through StopAsync,
        // the flag is cleared and the listener stopped here.
        using (await wifiPowerClientMutex.LockAsync())
        {
            if (responseRunning)
            {
                responseRunning = false;
                try
                {
                    Listener.Stop();
                }
                catch (Exception ex)
                {
                    _logger.Warning("Error stopping listener.", ex);
                }
            }
        }
    }

    void OnDataReceived(object sender, HttpParser.EventArgs2<Tuple<SlotIndex, string>> e)
    {
        DataReceived?.Invoke(this, e);
    }

    void OnSlotReceived(object sender, HttpParser.EventArgs2<SlotIndex> e)
    {
        SlotReceived?.Invoke(this, e);
    }

    void OnClientConnected(object sender, HttpParser.EventArgs2<HttpMessage> e)
    {
        HttpMessage message = e.Value;
        Socket socket = e.Sender as Socket;
        message.RemoteEndPoint = socket.RemoteEndPoint as IPEndPoint;
        message.LocalEndPoint = socket.LocalEndPoint as IPEndPoint;
        message.Uri = new Uri("http://" + message.LocalEndPoint.Address + ":" + message.LocalEndPoint.Port + message.RawText);
        message.Query = HttpUtility.ParseQueryString(message.Uri.Query);
        ClientConnected?.Invoke(this, e);
    }

    async Task ResponseFinished(Task task)
    {
        using (await wifiPowerClientMutex.LockAsync())
        {
            // Removal only happens while running; during StopAsync the whole set is cleared after
            // WhenAll instead.
            if (responseRunning)
            {
                byte dc;
                connectedClients.TryRemove(task, out dc);
            }
        }
    }
}
