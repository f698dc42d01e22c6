/*
 * Wraps an OkHttp WebSocket behind a blocking connect, send and close API and turns OkHttp's
 * listener callbacks into .NET events. Connect builds the upgrade request and starts the socket
 * under _lock. The nested ListenerAdapter receives OkHttp callbacks, runs them one at a time on
 * the thread pool and forwards them to the OnSocket* handlers. Those handlers complete openTask,
 * raise the public events and call Cleanup. Cleanup disposes the socket, detaches the handlers and
 * marks the instance disposed for good, so every later Connect, SendAsync or Close on it throws or
 * does nothing.
 */
using Android.Net;
using LanriLio.Util;
using Nito.AsyncEx;
using Square.OkHttp3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Square.OkHttp3.WebSocketListener;

/// <summary>
///  A synchronous WebSocket client based on OkHttp.
/// </summary>
/// <remarks>
/// Unlike System.Net.WebSockets.ClientWebSocket, this class can be reused by multiple threads.
/// </remarks>
class OkHttpWebSocket : IWebSocketConnection
{
    private readonly OkHttpClient client;

    /// <summary>
    /// Null before Connect succeeds and again after Cleanup; it is read and written only under
    /// _lock.
    /// </summary>
    private IWebSocket webSocket;
    private ListenerAdapter listener = null;
    /// <summary>
    /// Replaced by each Open call and completed by whichever comes first: the open callback, the
    /// failure callback or the cancellation token.
    /// </summary>
    private TaskCompletionSource<object> openTask;
    /// <summary>
    /// Set only by Cleanup and never reset, so after any failure, cancellation or close the
    /// instance cannot connect again.
    /// </summary>
    private bool disposed = false;
    private string protocol;
    private EventHandler connected;
    private EventHandler<FrameEventArgs> messageReceived;
    private EventHandler<SessionEventArgs> errorOccurred;
    private EventHandler closed;
    private EventHandler reconnecting;
    /// <summary>
    /// Guards webSocket, disposed and listener; Cleanup expects the caller to already hold it.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Sub-protocol negotiated during open.
    /// </summary>
    public string Address
    {
        get { return protocol; }
        private set { protocol = value; }
    }

    /// <summary>
    /// Each accessor below uses a lock-free compare-and-swap loop: it builds the combined or
    /// reduced delegate from the value it read, and retries if another thread changed the field
    /// before the exchange.
    /// </summary>
    public event EventHandler Connected
    {
        add
        {
            EventHandler handler = this.connected;
            EventHandler assumed;

            // If CompareExchange returns something other than assumed, another subscriber raced
            // in, so the loop rebuilds from the newer delegate and nothing is lost.
            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.connected, newValue, assumed);
            }
            while (handler != assumed);
        }

        remove
        {
            EventHandler handler = this.connected;
            EventHandler assumed;

            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.connected, newValue, assumed);
            }
            while (handler != assumed);
        }
    }

    public event EventHandler<FrameEventArgs> MessageReceived
    {
        add
        {
            EventHandler<FrameEventArgs> handler = this.messageReceived;
            EventHandler<FrameEventArgs> assumed;

            do
            {
                assumed = handler;
                EventHandler<FrameEventArgs> newValue = (EventHandler<FrameEventArgs>)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.messageReceived, newValue, assumed);
            }
            while (handler != assumed);
        }

        remove
        {
            EventHandler<FrameEventArgs> handler = this.messageReceived;
            EventHandler<FrameEventArgs> assumed;

            do
            {
                assumed = handler;
                EventHandler<FrameEventArgs> newValue = (EventHandler<FrameEventArgs>)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.messageReceived, newValue, assumed);
            }
            while (handler != assumed);
        }
    }
    public event EventHandler<SessionEventArgs> ErrorOccurred
    {
        add
        {
            EventHandler<SessionEventArgs> handler = this.errorOccurred;
            EventHandler<SessionEventArgs> assumed;

            do
            {
                assumed = handler;
                EventHandler<SessionEventArgs> newValue = (EventHandler<SessionEventArgs>)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.errorOccurred, newValue, assumed);
            }
            while (handler != assumed);
        }

        remove
        {
            EventHandler<SessionEventArgs> handler = this.errorOccurred;
            EventHandler<SessionEventArgs> assumed;

            do
            {
                assumed = handler;
                EventHandler<SessionEventArgs> newValue = (EventHandler<SessionEventArgs>)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.errorOccurred, newValue, assumed);
            }
            while (handler != assumed);
        }
    }
    public event EventHandler Closed
    {
        add
        {
            EventHandler handler = this.closed;
            EventHandler assumed;

            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.closed, newValue, assumed);
            }
            while (handler != assumed);
        }

        remove
        {
            EventHandler handler = this.closed;
            EventHandler assumed;

            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.closed, newValue, assumed);
            }
            while (handler != assumed);
        }
    }
    public event EventHandler Reconnecting
    {
        add
        {
            EventHandler handler = this.reconnecting;
            EventHandler assumed;

            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.reconnecting, newValue, assumed);
            }
            while (handler != assumed);
        }

        remove
        {
            EventHandler handler = this.reconnecting;
            EventHandler assumed;

            do
            {
                assumed = handler;
                EventHandler newValue = (EventHandler)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.reconnecting, newValue, assumed);
            }
            while (handler != assumed);
        }
    }

    private static readonly Logger log = Logger.GetInstance("SynchronousWebSocket", "Mivalix");

    /// <summary>
    /// Builds a derived client whose sockets come from the given Android Network's socket factory,
    /// which binds the connection to that network. Everything else is copied from the passed client
    /// by NewBuilder.
    /// </summary>
    public static OkHttpWebSocket CreateForNetwork(Network network, OkHttpClient client)
    {
        var builder = client.NewBuilder();
        builder.SocketFactory(network.SocketFactory);
        return new OkHttpWebSocket(builder.Build());
    }

    /// <summary>
    /// The adapter handlers attached here stay subscribed until Cleanup removes them.
    /// </summary>
    public OkHttpWebSocket(OkHttpClient client)
    {
        this.client = client;
        this.listener = new ListenerAdapter();
        this.listener.Open += OnSocketOpen;
        this.listener.Closed += OnSocketClosed;
        this.listener.TextMessage += OnSocketText;
        this.listener.BinaryMessage += OnSocketBinary;
        this.listener.Closing += OnSocketClosing;
        this.listener.Failure += OnSocketFailure;
    }

    private void CheckDisposed()
    {
        // Called under _lock by every public entry, so a cleaned-up instance rejects calls with
        // InvalidOperationException.
        if (disposed) { throw new InvalidOperationException("beese sting like hell"); }
    }

    /// <summary>
    /// Open the WebSocket.
    /// </summary>
    /// <param name="uri">URI of the WebSocket.</param>
    /// <param name="subProtocols">Requested sub-protocols.</param>
    /// <param name="headers">Request headers.</param>
    /// <param name="cancellationToken">Token that can cancel the operation.</param>
    public void Connect(System.Uri uri, IEnumerable<string> subProtocols, IDictionary<string, string> headers, CancellationToken cancellationToken)
    {
        IWebSocket opened = null;
        lock (_lock)
        {
            CheckDisposed();
            // A second Connect while a socket is held is refused rather than replacing it.
            if (webSocket != null) { throw new InvalidOperationException("w8, didn't close web socket"); }
            try
            {
                opened = Open(uri, subProtocols, headers, cancellationToken);
                webSocket = opened;
            }
            catch (Exception e)
            {
                // Any exception from building the request or starting the socket, including a null
                // headers dictionary, ends here and cleans the instance up.
                log.Warning(ResourceStrings.Lookup(19654) + e);
                Cleanup();
            }
        }

        // A non-null result means OkHttp accepted the request. The handshake itself finishes later
        // in OnSocketOpen or OnSocketFailure.
        if (opened != null)
            return;

        // The failure events are raised after leaving the lock, so subscriber code does not run
        // while _lock is held.
        EventHandler handler = this.reconnecting;
        if (handler != null)
            handler(this, EventArgs.Empty);
        if (this.errorOccurred != null)
            this.errorOccurred(this, new SessionEventArgs(WebSocketCloseCode.AbnormalClosure, "", false));
    }
    /// <summary>
    /// Open the WebSocket.
    /// </summary>
    /// <param name="uri">URI of the WebSocket.</param>
    /// <param name="subProtocols">Requested sub-protocols.</param>
    /// <param name="headers">Request headers.</param>
    /// <param name="cancellationToken">Token that can cancel the operation.</param>
    private IWebSocket Open(System.Uri uri, IEnumerable<string> subProtocols, IDictionary<string, string> headers, CancellationToken cancellationToken)
    {
        // Returns the OkHttp socket without waiting for the handshake. The outcome arrives through
        // the listener callbacks.
        var requestBuilder = new Request.Builder().Url(uri.ToString());

        foreach (var header in headers)
        {
            // Headers whose names appear in WebSocketHeaders.RequiredHeaders are skipped, ignoring
            // case, so caller values for them never reach the request.
            if (WebSocketHeaders.RequiredHeaders.Any(s => s.Equals(header.Key, StringComparison.OrdinalIgnoreCase)))
                continue;
            requestBuilder.AddHeader(header.Key, header.Value);
        }
        if (subProtocols != null)
        {
            // For example, ["chat", "v2"] becomes "chat, v2". An empty sequence joins to "", so no
            // protocol header is sent.
            var subProtocolsStr = String.Join(", ", subProtocols);
            if (subProtocolsStr != "")
            {
                requestBuilder.AddHeader("Sec-WebSocket-Protocol", subProtocolsStr);
            }
        }

        var lwebSocket = client.NewWebSocket(requestBuilder.Build(), listener);

        // RunContinuationsAsynchronously stops continuations on openTask from running inline on
        // the thread that completes it, such as a listener callback.
        openTask = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        cancellationToken.Register(() =>
        {
            // TrySetException fails once the open has already succeeded or failed, so a token that
            // fires after that point does nothing here.
            if (!openTask.TrySetException(new OperationCanceledException()))
                return;

            lock (_lock)
            {
                // Cancel drops the connection at once instead of performing a closing handshake.
                lwebSocket.Cancel();
                Cleanup();
            }

            if (this.reconnecting != null)
                this.reconnecting(this, EventArgs.Empty);

            if (this.errorOccurred != null)
                this.errorOccurred(this, new SessionEventArgs(WebSocketCloseCode.AbnormalClosure, "", false));
        });

        return lwebSocket;
    }

    /// <summary>
    /// Send a message.
    /// </summary>
    /// <param name="type">Type of the message.</param>
    /// <param name="data">Byte array of the message.</param>
    /// <param name="cancellationToken">Token that can cancel the operation.</param>
    public Task SendAsync(PayloadKind type, byte[] data, CancellationToken cancellationToken)
    {
        // Runs synchronously under _lock and returns an already completed task. Errors are thrown
        // directly, not stored in the task.
        lock (_lock)
        {
            CheckDisposed();
            if (webSocket == null) { throw new InvalidOperationException("Web socket is closed, yo"); }
            if (type == PayloadKind.Text)
            {
                // Text payloads are decoded from UTF-8, so invalid byte sequences become
                // replacement characters. A false result means OkHttp did not enqueue the message.
                if (!webSocket.Send(Encoding.UTF8.GetString(data)))
                {
                    throw new Exception("Didn't send text message");
                }
            }
            else if (type == PayloadKind.Binary)
            {
                // ByteString.Of wraps the array for OkHttp's binary frame.
                if (!webSocket.Send(Square.OkIO.ByteString.Of(data)))
                {
                    throw new Exception("Didn't send binary message");
                }
            }
            else
            {
                throw new ArgumentException("wat is type", ResourceStrings.Lookup(6866));
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Close the WebSocket.
    /// </summary>
    /// <param name="status">Status for the WebSocket close frame.</param>
    /// <param name="statusDescription">Reason for the WebSocket close frame.</param>
    /// <param name="cancellationToken">Token that can cancel the operation.</param>
    public void Close(WebSocketCloseCode status, string statusDescription, CancellationToken cancellationToken)
    {
        lock (_lock)
        {
            try
            {
                // Close does not pass on exceptions from closing, including the one thrown when
                // this instance is already cleaned up.
                CloseAsync(status, statusDescription, cancellationToken);
            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
    /// Runs synchronously despite its name and relies on Close holding _lock. A null webSocket
    /// throws here, and Close swallows that exception.
    /// </summary>
    private void CloseAsync(WebSocketCloseCode status, string statusDescription, CancellationToken cancellationToken)
    {
        CheckDisposed();
        // If the token fires before the close handshake ends, Cancel drops the connection and
        // reports an abnormal closure.
        cancellationToken.Register(Cancel);
        // 1005 is only a marker for "no code received" and cannot be sent in a close frame, so
        // normal closure (1000) is sent instead.
        if (status == WebSocketCloseCode.NoStatusReceived)
        {
            status = WebSocketCloseCode.NormalClosure;
        }

        webSocket.Close((int)status, statusDescription);
    }

    private void OnSocketText(object sender, ListenerAdapter.TextMessageEventArgs args)
    {
        // Incoming text is encoded back to UTF-8 bytes, so subscribers get byte payloads for both
        // kinds.
        messageReceived?.Invoke(this, new FrameEventArgs(PayloadKind.Text, Encoding.UTF8.GetBytes(args.Text)));
    }

    private void OnSocketBinary(object sender, ListenerAdapter.BinaryMessageEventArgs args)
    {
        messageReceived?.Invoke(this, new FrameEventArgs(PayloadKind.Binary, args.Bytes));
    }

    /// <summary>
    /// Runs when the peer starts closing. The finally block always answers with a close frame, even
    /// if a Closed subscriber throws.
    /// </summary>
    private void OnSocketClosing(object sender, ListenerAdapter.CloseEventArgs args)
    {
        try
        {
            closed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            int code = args.Code;
            // Maps the peer's code to one this side sends back. For example, 999 or 5000 become
            // 1002 and 1005 becomes 1000. 1004, 1006 and 1012 become 1002. 1000 and 3000 are
            // echoed unchanged.
            if (code < 1000 || code >= 5000)
            {
                code = 1002;
            }
            else if (code == 1005)
            {
                code = 1000;
            }
            else if ((code >= 1004 && code <= 1006) || (code >= 1012 && code <= 2999))
            {
                code = 1002;
            }
            // Replies through the socket in the callback arguments and echoes the peer's reason.
            args.Socket.Close(code, args.Reason);
        }
    }

    private void OnSocketOpen(object sender, ListenerAdapter.OpenEventArgs args)
    {
        try
        {
            // OkHttp's Headers.Get returns null when the server selected no sub-protocol, and that
            // null is stored.
            string protocol = args.Response.Headers().Get("Sec-WebSocket-Protocol");
            Address = protocol;
            // Completes the open before raising Connected, so a cancellation token firing later
            // finds the task done and does nothing.
            openTask.TrySetResult(null);

            EventHandler heh = this.connected;
            if (heh != null)
                heh(this, EventArgs.Empty);
        }
        finally
        {
            // The adapter already closed the body. This releases the response itself, after its
            // headers were read.
            args.Response.Close();
        }
    }

    private void OnSocketFailure(object sender, ListenerAdapter.FailureEventArgs args)
    {
        // Only has an effect if the open was still pending. A failure after a successful open
        // leaves openTask unchanged.
        openTask.TrySetException(new Exception(ResourceStrings.Lookup(12418) + args.Error.Message));

        lock (_lock)
        {
            Cleanup();
        }

        // Unlike OnSocketClosed and Cancel, both events are raised whether or not this call did
        // the cleanup.
        reconnecting?.Invoke(this, EventArgs.Empty);
        errorOccurred?.Invoke(this, new SessionEventArgs(WebSocketCloseCode.AbnormalClosure, "", false));
    }

    private void OnSocketClosed(object sender, ListenerAdapter.CloseEventArgs args)
    {
        bool cleaned;
        lock (_lock)
        {
            cleaned = Cleanup();
        }

        // The error is reported only when this call did the cleanup. If a failure or cancellation
        // cleaned up first, the closure is not reported a second time.
        if (cleaned)
        {
            // The peer's close code and reason are passed through as they are, with true where the
            // failure paths pass false.
            errorOccurred?.Invoke(this, new SessionEventArgs((WebSocketCloseCode)args.Code, args.Reason, true));
        }
    }

    /// <summary>
    /// Cleanups okhttp objects.
    /// </summary>
    /// <remarks>
    /// The caller should have <see cref="_lock"/> locked.
    /// </remarks>
    /// <returns>Whether this call did the cleanup.</returns>
    private bool Cleanup()
    {
        // Makes the method idempotent: only the first call disposes the socket and detaches the
        // handlers.
        if (disposed)
        {
            return false;
        }
        else
        {
            disposed = true;
            webSocket?.Dispose();
            webSocket = null;
        }

        // Detaching the handlers means later OkHttp callbacks on the adapter reach none of this
        // instance's handlers.
        listener.Open -= OnSocketOpen;
        listener.Closed -= OnSocketClosed;
        listener.TextMessage -= OnSocketText;
        listener.BinaryMessage -= OnSocketBinary;
        listener.Closing -= OnSocketClosing;
        listener.Failure -= OnSocketFailure;
        listener = null;

        return true;
    }

    /// <summary>
    /// Registered on the close token. It drops the connection immediately and reports an abnormal
    /// closure, unless the instance was already cleaned up.
    /// </summary>
    private void Cancel()
    {
        bool cleaned;
        lock (_lock)
        {
            if (disposed)
            {
                return;
            }
            webSocket.Cancel();
            cleaned = Cleanup();
        }

        if (cleaned)
        {
            errorOccurred?.Invoke(this, new SessionEventArgs(WebSocketCloseCode.AbnormalClosure, "", false));
        }
    }

    /// <summary>
    /// Turns OkHttp's callbacks into .NET events. Each override waits for asyncLock, so handlers
    /// run one at a time, and then runs the handler on the thread pool.
    /// </summary>
    private sealed class ListenerAdapter : WebSocketListener
    {
        /// <summary>
        /// An AsyncLock can be awaited without blocking the OkHttp thread that delivered the
        /// callback. It is released only after the handler's Task.Run finishes.
        /// </summary>
        private readonly AsyncLock asyncLock = new AsyncLock();

        public event EventHandler<FailureEventArgs> Failure;
        public event EventHandler<CloseEventArgs> Closing;
        public event EventHandler<CloseEventArgs> Closed;
        public event EventHandler<OpenEventArgs> Open;
        public event EventHandler<BinaryMessageEventArgs> BinaryMessage;
        public event EventHandler<TextMessageEventArgs> TextMessage;

        /// <summary>
        /// These overrides are async void. Handler exceptions are caught and logged, because
        /// otherwise they would be rethrown with no caller to observe them.
        /// </summary>
        public override async void OnClosing(IWebSocket websocket, int code, string reason)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Closing?.Invoke(this, new CloseEventArgs(websocket, code, reason));
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception during OnClosing(): " + e);
                    }
                });
            }
        }

        public override async void OnClosed(IWebSocket websocket, int code, string reason)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        Closed?.Invoke(this, new CloseEventArgs(websocket, code, reason));
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception during OnClosed(): " + e);
                    }
                });
            }
        }

        public override async void OnFailure(IWebSocket websocket, Java.Lang.Throwable throwable, Response response)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // The failure response body is closed before the event is raised, because
                        // subscribers get only the socket and the error.
                        response?.Body()?.Close();
                        Failure?.Invoke(this, new FailureEventArgs(websocket, throwable));
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception during OnFailure(): " + e);
                    }
                });
            }
        }

        public override async void OnMessage(IWebSocket websocket, string text)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        TextMessage?.Invoke(this, new TextMessageEventArgs(websocket, text));
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception during OnMessage(text): " + e);
                    }
                });
            }
        }

        public override async void OnMessage(IWebSocket websocket, Square.OkIO.ByteString bytes)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // ToByteArray copies the OkIO ByteString into a managed array for the
                        // event.
                        BinaryMessage?.Invoke(this, new BinaryMessageEventArgs(websocket, bytes.ToByteArray()));
                    }
                    catch (Exception e)
                    {
                        log.Error("Exception during OnMessage(bytes): " + e);
                    }
                });
            }
        }

        public override async void OnOpen(IWebSocket websocket, Response response)
        {
            using (await asyncLock.LockAsync())
            {
                await Task.Run(() =>
                {
                    try
                    {
                        // Only the body is closed here. The response object is passed on so
                        // OnSocketOpen can read its headers and then close it.
                        response?.Body()?.Close();
                        Open?.Invoke(this, new OpenEventArgs(websocket, response));
                    }
                    catch (Exception e)
                    {
                        log.Error(ResourceStrings.Lookup(19896) + e);
                    }
                });
            }
        }

        /// <summary>
        /// Plain carriers for callback data. Socket is the OkHttp socket that raised the callback,
        /// and OnSocketClosing replies through it.
        /// </summary>
        public class CloseEventArgs : EventArgs
        {
            public IWebSocket Socket;
            public int Code;
            public string Reason;

            public CloseEventArgs(IWebSocket socket, int code, string reason)
            {
                this.Socket = socket;
                this.Code = code;
                this.Reason = reason;
            }
        }

        public class FailureEventArgs : EventArgs
        {
            public IWebSocket Socket;
            public Java.Lang.Throwable Error;

            public FailureEventArgs(IWebSocket socket, Java.Lang.Throwable error)
            {
                this.Socket = socket;
                this.Error = error;
            }
        }

        public class BinaryMessageEventArgs : EventArgs
        {
            public IWebSocket Socket;
            public byte[] Bytes;

            public BinaryMessageEventArgs(IWebSocket socket, byte[] bytes)
            {
                this.Socket = socket;
                this.Bytes = bytes;
            }
        }

        public class TextMessageEventArgs : EventArgs
        {
            public IWebSocket Socket;
            public string Text;

            public TextMessageEventArgs(IWebSocket socket, string text)
            {
                this.Socket = socket;
                this.Text = text;
            }
        }

        public class OpenEventArgs : EventArgs
        {
            public IWebSocket Socket;
            public Response Response;

            public OpenEventArgs(IWebSocket socket, Response response)
            {
                this.Socket = socket;
                this.Response = response;
            }
        }
    }
}
