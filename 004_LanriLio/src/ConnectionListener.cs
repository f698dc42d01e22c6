using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

class ConnectionListener
{
    /// <summary>
    /// The local IP-Endpoint, which is default.
    /// </summary>
    public static readonly EndPoint LoopbackEndPoint = new IPEndPoint(IPAddress.Loopback, 0);

    protected readonly List<SocketConnection> Connections = new List<SocketConnection>();

    /// <summary>
    /// Occurs when a socket is asynchron accepted.
    /// </summary>
    public event EventHandler<SocketConnection> OnAccept;

    /// <summary>
    /// The <see cref="SocketListener"/> instance for listing.
    /// </summary>
    private SocketListener listener;

    /// <summary>
    /// The accept task.
    /// </summary>
    private Task acceptTask;

    /// <summary>
    /// The cancellation handler for the accept task.
    /// </summary>
    private CancellationTokenSource cancellationSource;

    /// <summary>
    /// An AsyncLock for locking.
    /// </summary>
    private readonly AsyncLock lockObject = new AsyncLock();

    /// <summary>
    /// If the instance is active.
    /// </summary>
    private bool isActive;

    /// <summary>
    /// The local IP-Endpoint, which listen on.
    /// </summary>
    public EndPoint Endpoint
    {
        get
        {
            // This is null before the first start.
            return this.listener?.Endpoint;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectionListener"/> class.
    /// </summary>
    public ConnectionListener()
    {
    }

    /// <summary>
    /// Start listening.
    /// </summary>
    public Task StartAsync()
    {
        return StartListeningAsync(LoopbackEndPoint);
    }

    /// <summary>
    /// Start listening on a given endpoint.
    /// </summary>
    /// <param name="ipEndpoint">The local endpoint, which listen on.</param>
    public async Task StartListeningAsync(EndPoint ipEndpoint)
    {
        using (await this.lockObject.LockAsync())
        {
            if (this.isActive)
            {
                // A second start while active fails instead of replacing the running listener.
                throw new System.InvalidOperationException("Listener is still active.");
            }

            this.listener = new SocketListener(ipEndpoint);
            this.listener.Start();

            this.cancellationSource = new CancellationTokenSource();
            this.acceptTask = Accept(this.cancellationSource.Token);
            // The flag is set last, so a failing Start leaves the instance inactive and a later
            // start may retry.
            this.isActive = true;
        }
    }

    /// <summary>
    /// Stop listening.
    /// </summary>
    public async Task StopAsync()
    {
        using (await this.lockObject.LockAsync())
        {
            if (!this.isActive)
            {
                return;
            }

            // Cancelling first makes the loop leave at its next check, and stopping the listener
            // then ends a pending accept through ObjectDisposedException.
            this.cancellationSource.Cancel();

            this.listener.Stop();
            // Waiting here lets the loop finish before the token source is disposed and before a
            // new start can replace the listener, so one start never overlaps a running loop.
            try
            {
                await this.acceptTask;
            }
            finally
            {
                this.cancellationSource.Dispose();

                this.isActive = false;
            }
        }
    }

    /// <summary>
    /// The working loop, which accepts incoming connections.
    /// </summary>
    /// <param name="token">Cancellation for the asynch task.</param>
    private async Task Accept(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            Socket socket;

            try
            {
                // Handlers run on this loop, so a slow OnAccept handler delays the next accept,
                // and an exception from it ends the loop and faults the accept task awaited in
                // StopAsync.
                socket = await this.listener.AcceptAsync();
            }
            catch (ObjectDisposedException)
            {
                break;
            }

            this.OnAccept?.Invoke(this, new SocketConnection(socket));
        }
    }
}
