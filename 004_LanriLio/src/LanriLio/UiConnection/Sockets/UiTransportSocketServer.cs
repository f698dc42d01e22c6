using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Nito.AsyncEx;

namespace LanriLio.UiConnection.Sockets
{
    /// <summary>
    /// The server side of a socket transport: listens for connections and passes
    /// received messages to the local ui connection.
    /// </summary>
    public class UiTransportSocketServer : IUiTransport
    {
        private static readonly Logger logger = Logger.GetInstance(ResourceStrings.Lookup(14726), ResourceStrings.Lookup(7670));

        /// <summary>
        /// Serializes StartAsync and StopAsync so the started flag and the listener are only read
        /// or changed by one caller at a time.
        /// </summary>
        private readonly AsyncLock serverLock = new AsyncLock();
        private ConnectionListener socketListener;
        private IUiConnection localConnection;
        private bool started = false;

        /// <summary>
        /// Guarded by lock(clients) because accept and close callbacks run outside serverLock, on
        /// other threads.
        /// </summary>
        private List<ClientSession> clients = new List<ClientSession>();

        /// <summary>
        /// Gets or sets the local ui connection. Will pass all messages from the
        /// socket client and will consume all messages from the client.
        /// </summary>
        public IUiConnection LocalConnection
        {
            get { return localConnection; }
            set { localConnection = value; }
        }

        /// <summary>
        /// Gets the local endpoint which is listening.
        /// </summary>
        /// <value>The local endpoint.</value>
        public EndPoint LocalEndPoint
        {
            get { return socketListener?.Endpoint; }
        }

        /// <summary>
        /// Starts the transport socket server on the default listen endpoint.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the start operation.</returns>
        public Task StartAsync()
        {
            return StartAsync(ConnectionListener.LoopbackEndPoint);
        }

        /// <summary>
        /// Starts the transport socket server on the specified endpoint.
        /// </summary>
        /// <param name="endpoint">The local endpoint to listen on.</param>
        /// <returns>A <see cref="Task"/> representing the start operation.</returns>
        public async Task StartAsync(EndPoint endpoint)
        {
            using (await serverLock.LockAsync())
            {
                if (started)
                    throw new InvalidOperationException("Already started");

                started = true;

                socketListener = new ConnectionListener();
                // Subscribe before listening starts so that no connection accepted early is
                // missed.
                socketListener.OnAccept += Listener_OnAccepted;
                await socketListener.StartListeningAsync(endpoint);

                logger.Info(string.Format("Listening at: {0}", LocalEndPoint));
            }
        }

        /// <summary>
        /// Stops the transport socket server, closing all connections.
        /// </summary>
        /// <returns>A <see cref="Task"/> representing the stop operation.</returns>
        public async Task StopAsync()
        {
            using (await serverLock.LockAsync())
            {
                if (!started)
                    return;

                // Close the listener first and wait for accept tasks to be cancelled:
                try
                {
                    // The listener is stopped before the clients so that no new session is added
                    // while the existing ones are being shut down.
                    await socketListener.StopAsync();
                }
                catch
                {
                    // Ignore:
                }

                // Shut down all clients and wait for their threads to exit:
                await Task.WhenAll(clients.ToArray().Select(client => client.Stop().ContinueWith(task => task.Exception)));

                // Each session's Stop also removes it through OnClosed. Clearing here removes any
                // entries still left afterwards.
                lock (clients)
                    clients.Clear();

                started = false;
                logger.Info("Stopped");
            }
        }

        /// <summary>
        /// Sends the specified message to all the connected clients.
        /// </summary>
        /// <param name="msg">The message to send.</param>
        /// <returns>A <see cref="Task"/> representing the send operation.</returns>
        public Task SendAsync(Message msg)
        {
            // Serialized once and reused for every client. Formatting.None keeps the JSON on a
            // single line without indentation.
            var json = msg.GetJson().ToString(Newtonsoft.Json.Formatting.None);
            // Snapshot of the list, so sessions that are added or removed while sending do not
            // change what is being enumerated.
            var clients = this.clients.ToArray();

            // ContinueWith turns each send fault into a result, so one failing client cannot fault
            // the whole WhenAll or stop the others from being sent to.
            return Task.WhenAll(clients.Select(client =>
                client.Arguments(json).ContinueWith(task => task.Exception)));
        }

        /// <summary>
        /// Called when a socket was accepted on the server.
        /// </summary>
        private void Listener_OnAccepted(object sender, SocketConnection e)
        {
            ClientSession client;
            lock (clients)
            {
                // The session is added to the list before Start runs, so an immediate OnClosed
                // (for example, from a socket that is already dead) finds it and removes it.
                client = new ClientSession(e);
                client.OnMessage += ClientOnOnReceived;
                client.OnClosed += ClientOnOnClosed;

                clients.Add(client);
            }

            // Setup the new client connection:
            TaskExtensions2.ObserveExceptions(client.Start(), true);
        }

        private async Task ClientOnOnReceived(ClientSession arg1, string arg2)
        {
            // LocalConnection must be set before clients send anything. Exceptions thrown here are
            // caught and logged by the session's receive loop.
            await LocalConnection.ReceiveHandlerAsync(new Message(arg2));
        }

        private Task ClientOnOnClosed(ClientSession arg)
        {
            // Simply remove the client from the list of clients:
            ClientOnOnClosedInternal(arg);
            return Task.CompletedTask;
        }

        private void ClientOnOnClosedInternal(ClientSession client)
        {
            lock (clients)
                clients.Remove(client);
        }

        /// <summary>
        /// An accepted client connection: passes each received line to the server
        /// and can send data back to the client.
        /// </summary>
        internal class ClientSession
        {
            // States of the client connection:
            public enum SessionState
            {
                Uninitialized,
                Initialized
            }

            private static readonly Logger logger = Logger.GetInstance(ResourceStrings.Lookup(14782), ResourceStrings.Lookup(7670));

            private readonly AsyncLock clientLock = new AsyncLock();

            private Task receivingTask;
            private CancellationTokenSource cancellationTokenSource;

            /// <summary>
            /// Called when a line is received.
            /// </summary>
            public Func<ClientSession, string, Task> OnMessage;
            /// <summary>
            /// Called when the client connection has closed.
            /// </summary>
            public Func<ClientSession, Task> OnClosed;

            /// <summary>
            /// Gets the current state of the client.
            /// </summary>
            public SessionState CurrentState { get; private set; }

            private SocketConnection Stream { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ClientSession"/> class.
            /// </summary>
            public ClientSession(SocketConnection socket)
            {
                Stream = socket;
            }

            /// <summary>
            /// Sends a string of data to the client.
            /// </summary>
            public Task Arguments(string data)
            {
                return Stream.SendAsync(data);
            }

            /// <summary>
            /// Starts the client to receive.
            /// </summary>
            public async Task Start()
            {
                using (await clientLock.LockAsync())
                {
                    // A second Start on a session that is already running throws instead of
                    // starting another receive loop.
                    if (CurrentState == SessionState.Initialized)
                        throw new SocketException(10056);

                    // The socket is already disconnected. Close it and report it as closed without
                    // starting a receive loop.
                    if(!Stream.ConnectedSocket.Connected)
                    {
                        try
                        {
                            Stream.ConnectedSocket.Close();
                        }
                        catch(SocketException)
                        {
                            // Ignore:
                        }

                        CurrentState = SessionState.Uninitialized;
                        DoOnClosed();

                        return;
                    }

                    cancellationTokenSource = new CancellationTokenSource();
                    // Started while the lock is held. The loop runs until cancellation or until a
                    // read fails.
                    receivingTask = ReceivingThreadAsync();

                    CurrentState = SessionState.Initialized;
                }
            }

            /// <summary>
            /// Stops the client.
            /// </summary>
            /// <returns>A <see cref="Task"/> representing the stop operation.</returns>
            public async Task Stop()
            {
                using (await clientLock.LockAsync())
                {
                    // Stop on a session that was never started, or is already stopped, does
                    // nothing and does not raise OnClosed here.
                    if (CurrentState == SessionState.Uninitialized)
                        return;

                    // Stop the reading thread:
                    cancellationTokenSource.Cancel();

                    try
                    {
                        // Shutting down both directions makes a pending read end, so the receive
                        // loop can exit.
                        Stream.ConnectedSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch(SocketException)
                    {
                        // Ignore:
                    }

                    // We don't care if the thread ends in an error:
                    try
                    {
                        // Only InvalidOperationException from the loop is swallowed. Any other
                        // exception propagates out of Stop.
                        await receivingTask;
                    }
                    catch (InvalidOperationException) { }

                    // Close the socket:
                    try
                    {
                        Stream.ConnectedSocket.Close();
                    }
                    catch (SocketException)
                    {
                        // Ignore:
                    }

                    // Disposed only after the receive loop has finished, so the loop no longer
                    // reads the token.
                    cancellationTokenSource.Dispose();

                    // We're now finished:
                    CurrentState = SessionState.Uninitialized;
                }

                // Raised after the lock is released, so a handler can call back into this session
                // without waiting on clientLock.
                DoOnClosed();
            }

            /// <summary>
            /// The actual receiving thread.
            /// </summary>
            /// <returns>A <see cref="Task"/> representing the thread.</returns>
            private async Task ReceivingThreadAsync()
            {
                while (true)
                {
                    if (cancellationTokenSource.IsCancellationRequested)
                        break;

                    string line;

                    try
                    {
                        // Any read failure ends the session. Stop is not awaited because Stop
                        // itself awaits this task, and waiting here would block on it.
                        line = await Stream.ReadTextAsync(cancellationTokenSource.Token);
                    }
                    catch
                    {
                        TaskExtensions2.ObserveExceptions(Stop(), true);
                        break;
                    }

                    try
                    {
                        // Copied to a local so that a change to the delegate between the null
                        // check and the call cannot result in invoking null.
                        var onMessage = OnMessage;

                        if(onMessage != null)
                            await onMessage(this, line);
                    }
                    catch(Exception ex)
                    {
                        // Handler failures are only logged. The loop keeps reading, so one bad
                        // message does not close the session.
                        logger.Error("Error handling receive event: " + ex);
                    }
                }
            }


            private void DoOnClosed()
            {
                // Copied to a local for the same reason as OnMessage. Exceptions from the handler
                // are observed and not rethrown to the caller.
                var onClosed = OnClosed;

                if (onClosed != null)
                    TaskExtensions2.ObserveExceptions(onClosed(this), true);
            }
        }
    }
}
