/*
 * Runs a TCP server that takes one connection at a time: it reads a request until the peer stops
 * sending, handles it, sends back a reply and closes the socket. HandleRequest uses the first
 * capture group of a pattern match as a key, looks that key up in the ResourceCache, and queues
 * parsing on the matched client through a KeyedTaskRunner keyed by it. StartAsync must run before
 * StopAsync. StopAsync cancels the loop, stops the listener, and waits for the loop and any queued
 * work to finish.
 */
#define TALRATIX_LOG_VERBOSE
using Nito.AsyncEx;
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
// ReSharper disable LocalizableElement

internal class SocketServer
{
    /// <summary>
    /// Source of the clients that requests are sent to, keyed by the captured text.
    /// </summary>
    private ResourceCache cache;
    public TcpListener Listener;
    /// <summary>
    /// Upper bound in bytes on one request, since ReceiveAsync reads into one buffer of this size.
    /// </summary>
    private const int BufferSize = 16384;
    private CancellationTokenSource cancellationSource;
    private Task acceptTask;
    /// <summary>
    /// Work queued here by HandleRequest runs apart from the accept loop, so StopAsync must wait on
    /// it separately.
    /// </summary>
    private KeyedTaskRunner taskRunner = new KeyedTaskRunner();

    private static readonly Logger Log = Logger.GetInstance(ResourceStrings.Lookup(18071), ResourceStrings.Lookup(7670));

    public SocketServer(ResourceCache cache)
    {
        this.cache = cache;
    }

    public Task StartAsync()
    {
        this.cancellationSource = new CancellationTokenSource();
        CancellationToken token = this.cancellationSource.Token;
        // Port 0 lets the OS choose a free port. The bound port can be read from Listener once it
        // has started.
        this.Listener = new TcpListener(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));
        this.Listener.Server.NoDelay = true;
        this.Listener.Start();
        // The loop runs in the background, so StartAsync returns a finished task at once.
        this.acceptTask = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                Socket acceptedSocket = null;
                try
                {
                    acceptedSocket = await this.Listener.AcceptSocketAsync();
                    string request = await this.ReceiveAsync(acceptedSocket, token);
                    // Null means no bytes arrived before the peer closed or the 100 ms wait ran
                    // out, so no reply is sent.
                    if (request != null)
                    {
                        try
                        {
                            this.HandleRequest(request);
                        }
                        catch (Exception ex)
                        {
                            // The error text goes out so the client still gets a reply. The
                            // failure is logged and the loop moves on to the next connection.
                            Log.Error(ResourceStrings.Lookup(18138) + ex);
                            await this.SendAsync(acceptedSocket, ResourceStrings.Lookup(18053), token);
                            // The finally block still runs, so the socket is closed even though
                            // the success reply is skipped.
                            continue;
                        }
                        await this.SendAsync(acceptedSocket, ResourceStrings.Lookup(18086), token);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (InvalidOperationException)
                {
                }
                catch (SocketException)
                {
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Any other error is logged and rethrown, which ends the accept loop.
                    // StopAsync swallows it when awaiting.
                    Log.Error(ResourceStrings.Lookup(18138) + ex);
                    throw;
                }
                finally
                {
                    // The socket is shut down and closed after every iteration, success or not,
                    // and errors during this are ignored.
                    if (acceptedSocket != null)
                    {
                        try
                        {
                            acceptedSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        }
                        catch { }
                        try
                        {
                            acceptedSocket.Close();
                        }
                        catch { }
                    }
                }
            }
        });
        return Task.FromResult(0);
    }

    public async Task StopAsync()
    {
        this.cancellationSource.Cancel();
        // Stopping the listener makes a pending AcceptSocketAsync throw, and the loop's catch
        // blocks absorb that.
        this.Listener.Stop();
        try
        {
            await this.acceptTask;
        }
        catch
        {
        }
        // Waits for parsing queued by HandleRequest, which the loop never awaits.
        await this.taskRunner.WaitForPendingAsync(null);
        this.cancellationSource.Dispose();
        this.cancellationSource = null;
    }

    /// <summary>
    /// Wakes the ReceiveAsync or SendAsync call that is waiting on the event stored in UserToken.
    /// </summary>
    private void OnIoCompleted(object sender, SocketAsyncEventArgs e)
    {
        ((AsyncAutoResetEvent)e.UserToken).Set();
    }

    /// <summary>
    /// Reads chunks into one buffer, moving the window forward after each one. For example, a
    /// 1000-byte chunk sets offset to 1000 and leaves a window of 15384 bytes. The read ends when a
    /// read returns 0 bytes or no data comes within 100 ms.
    /// </summary>
    private async Task<string> ReceiveAsync(Socket socket, CancellationToken cancellationToken)
    {
        SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
        string text;
        try
        {
            AsyncAutoResetEvent taskCompletionSource = new AsyncAutoResetEvent();
            socketAsyncEventArgs.UserToken = taskCompletionSource;
            socketAsyncEventArgs.Completed += this.OnIoCompleted;
            socketAsyncEventArgs.SetBuffer(new byte[BufferSize], 0, BufferSize);
            int offset = 0;
            while (true)
            {
                // A false return means the read finished synchronously and its result is ready, so
                // there is no wait.
                if (socket.ReceiveAsync(socketAsyncEventArgs))
                {
                    bool timedOut = false;
                    using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(100))
                    {
                        using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                        {
                            try
                            {
                                await taskCompletionSource.WaitAsync(linkedTokenSource.Token);
                            }
                            catch (OperationCanceledException)
                            {
                                timedOut = true;
                            }
                        }
                    }
                    if (timedOut)
                    {
                        // A timeout or cancellation ends the read but keeps the bytes already
                        // received.
                        break;
                    }
                }
                if (socketAsyncEventArgs.SocketError != System.Net.Sockets.SocketError.Success)
                {
                    // A socket error is only logged, and the zero-byte check below decides whether
                    // to stop.
                    Log.Warning(ResourceStrings.Lookup(18125));
                }
                if (socketAsyncEventArgs.BytesTransferred == 0)
                {
                    break;
                }
                offset += socketAsyncEventArgs.BytesTransferred;
                socketAsyncEventArgs.SetBuffer(offset, BufferSize - offset);
            }
            if (offset <= 0)
            {
                text = null;
            }
            else
            {
                text = Encoding.UTF8.GetString(socketAsyncEventArgs.Buffer, 0, offset);
            }
        }
        finally
        {
            socketAsyncEventArgs.Dispose();
        }
        return text;
    }

    /// <summary>
    /// Sends the UTF-8 bytes of the message in one call, waiting at most 100 ms or until the token
    /// is cancelled. A cancellation here is not caught, so it reaches the caller.
    /// </summary>
    private async Task SendAsync(Socket socket, string message, CancellationToken cancellationToken)
    {
        SocketAsyncEventArgs socketAsyncEventArgs = new SocketAsyncEventArgs();
        try
        {
            AsyncAutoResetEvent taskCompletionSource = new AsyncAutoResetEvent();
            EventHandler<SocketAsyncEventArgs> value = this.OnIoCompleted;
            socketAsyncEventArgs.UserToken = taskCompletionSource;
            socketAsyncEventArgs.Completed += value;
            byte[] bytes = Encoding.UTF8.GetBytes(message);
            socketAsyncEventArgs.SetBuffer(bytes, 0, bytes.Length);
            if (socket.SendAsync(socketAsyncEventArgs))
            {
                using (CancellationTokenSource timeoutTokenSource = new CancellationTokenSource(100))
                {
                    using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutTokenSource.Token))
                    {
                        await taskCompletionSource.WaitAsync(linkedTokenSource.Token);
                    }
                }
            }
            if (socketAsyncEventArgs.SocketError != System.Net.Sockets.SocketError.Success)
            {
                Log.Warning(ResourceStrings.Lookup(18154));
            }
        }
        finally
        {
            socketAsyncEventArgs.Dispose();
        }
    }

    private void HandleRequest(string line)
    {
        Match match = Regex.Match(line, ResourceStrings.Lookup(17157));
        if (!match.Success)
        {
            // The exception reaches the accept loop, which logs it and replies with the error
            // text.
            throw new FormatException(ResourceStrings.Lookup(17193));
        }
        string uuid = match.Groups[1].Value;
        CatalogClient client = this.cache.Find(uuid);
        if (client == null)
        {
            // An unknown key is dropped without an error, so the client still gets the success
            // reply.
            return;
        }
        // This queues the call and returns without awaiting it, so the reply is sent before
        // parsing ends.
        this.taskRunner.Execute(uuid, false, () => client.ParseAndNotifyAsync(line));
    }
}
