/*
 * Keeps a long-lived HTTP GET open to a server-sent events endpoint, parses the text/event-stream
 * body into events and reconnects after failures until it is closed. The constructor starts the
 * Start loop straight away. Start sends each request, handles redirects and status codes, and
 * reads the stream line by line. DispatchError sets the Connecting state and waits before the next
 * attempt. CloseAsync sets Closed, cancels the shared token, disposes the stream and waits for the
 * loop to finish. State changes and handler calls are serialized through _asyncLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Nito.AsyncEx;

internal class ServerSentEventsClient
{
    /// <summary>
    /// The constructor removes any caller-supplied value for this header from the custom headers,
    /// so the header is only ever sent from _lastEventId; the copied dictionary matches it
    /// case-insensitively.
    /// </summary>
    private const string LastEventIdHeader = "Last-Event-Id";
    private const string DefaultEventName = "message";
    private static readonly Logger log = Logger.GetInstance("SSE", "<unreadable>");
    /// <summary>
    /// Cancelled by CloseAsync; its token stops the reconnect delay, the pending GET and the read
    /// loop.
    /// </summary>
    private CancellationTokenSource _disposeCancellationTokenSource;
    private CancellationToken _disposedToken;
    private HttpClientHandler _httpClientHandler;
    private HttpClient _httpClient;

    private Stream _responseStream;
    /// <summary>
    /// Guards State changes together with the open, message and close handler calls, so a reconnect
    /// cannot set Connecting after CloseAsync has set Closed.
    /// </summary>
    private AsyncLock _asyncLock = new AsyncLock();
    private Uri _url;
    /// <summary>
    /// Holds the URL that was in use before a 307; DispatchError restores it, so a temporary
    /// redirect lasts for one connection only, while a 301 keeps the new URL.
    /// </summary>
    private Uri _inactiveUrl;
    private Dictionary<string, string> _customRequestHeaders;
    private Task _task;
    /// <summary>
    /// Milliseconds that DispatchError waits before reconnecting; a "retry" field in the stream
    /// replaces it.
    /// </summary>
    private int _reconnectionTimeMs = 1000;
    /// <summary>
    /// Empty means no Last-Event-Id header is sent.
    /// </summary>
    private string _lastEventId = String.Empty;
    /// <summary>
    /// Starts as Connecting, the enum's zero value.
    /// </summary>
    public ConnectionState State { get; private set; }

    /// <summary>
    /// The three handler fields are awaited one at a time by the loop, so a slow handler delays
    /// reading the stream.
    /// </summary>
    public Func<object, HttpStatusInfo, Task> onMessage;
    public Func<object, EventArgs, Task> onOpen;
    public Func<object, ItemEventArgs, Task> onEvent;

    /// <summary>
    /// Automatic redirects are turned off so that Start can see 301 and 307 responses and update
    /// _url itself.
    /// </summary>
    public ServerSentEventsClient(Uri url, Dictionary<string, string> customRequestHeaders)
    {
        _disposeCancellationTokenSource = new CancellationTokenSource();
        _disposedToken = _disposeCancellationTokenSource.Token;
        _url = url;
        _httpClientHandler = new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false };
        _httpClient = new HttpClient(_httpClientHandler);
        if (customRequestHeaders != null)
        {
            _customRequestHeaders = new Dictionary<string, string>(customRequestHeaders, StringComparer.OrdinalIgnoreCase);
            if (_customRequestHeaders.ContainsKey(LastEventIdHeader))
            {
                _lastEventId = _customRequestHeaders[LastEventIdHeader];
                _customRequestHeaders.Remove(LastEventIdHeader);
            }
        }
        // The running loop is stored so CloseAsync can await it before disposing the HttpClient.
        _task = Start();
    }

    /// <summary>
    /// Copies the delegate to a local first, so a handler cleared between the null check and the
    /// call does not cause a null invocation.
    /// </summary>
    private async Task RaiseMessage(object sender, HttpStatusInfo message)
    {
        var handler = onMessage;
        if (handler != null)
        {
            await handler(sender, message);
        }
    }

    private async Task RaiseOpen(object sender, EventArgs args)
    {
        var handler = onOpen;
        if (handler != null)
        {
            await handler(sender, args);
        }
    }

    private async Task RaiseEvent(object sender, ItemEventArgs args)
    {
        var handler = onEvent;
        if (handler != null)
        {
            await handler(sender, args);
        }
    }

    /// <summary>
    /// Only the first call does any work, because later calls find Closed and return. The message
    /// is raised under the lock. Cancelling and disposing happen after the lock is released, and
    /// disposing the stream breaks a pending ReadLineAsync. The client and handler are disposed
    /// only after the loop task has ended.
    /// </summary>
    public async Task CloseAsync(HttpStatusInfo message = null)
    {
        using (await _asyncLock.LockAsync())
        {
            if (State == ConnectionState.Closed)
            {
                return;
            }

            State = ConnectionState.Closed;
            if (message != null)
            {
                await RaiseMessage(this, message);
            }
        }

        _disposeCancellationTokenSource.Cancel();
        _responseStream?.Dispose();
        await _task;
        _httpClient.CancelPendingRequests();
        _httpClient.Dispose();
        _httpClientHandler.Dispose();
    }

    /// <summary>
    /// Returns true when the loop should stop, either because the client is already closed or
    /// because the delay was cancelled by a close. Returns false to request another attempt.
    /// </summary>
    private async Task<bool> DispatchError(HttpStatusCode? httpStatusCode, string reason)
    {
        using (await _asyncLock.LockAsync())
        {
            if (State == ConnectionState.Closed)
            {
                return true;
            }

            State = ConnectionState.Connecting;
            await RaiseMessage(this, new HttpStatusInfo(httpStatusCode, reason));
        }

        if (_inactiveUrl != null)
        {
            _url = _inactiveUrl;
            _inactiveUrl = null;
        }

        try
        {
            // With the default 1000 this waits one second; after "retry: 5000" it waits five
            // seconds.
            await Task.Delay(_reconnectionTimeMs, _disposedToken);
        }
        catch (TaskCanceledException)
        {
            return true;
        }

        return false;
    }

    private async Task Start()
    {
        while (State != ConnectionState.Closed)
        {
            try
            {
                _disposedToken.ThrowIfCancellationRequested();

                // The headers are rebuilt on every attempt so that the newest _lastEventId goes
                // out with each reconnect.
                _httpClient.DefaultRequestHeaders.Clear();

                if (string.Empty != _lastEventId)
                {
                    _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(LastEventIdHeader, _lastEventId);
                }

                if (_customRequestHeaders != null)
                {
                    foreach (var requestHeader in _customRequestHeaders)
                    {
                        _httpClient.DefaultRequestHeaders.TryAddWithoutValidation(requestHeader.Key, requestHeader.Value);
                    }
                }

                // ResponseHeadersRead makes the call return once the headers arrive, so the body
                // can be read as a stream.
                using (var response = await _httpClient.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, _disposedToken))
                {
                    // 500, 502, 503 and 504 are treated as temporary: the loop reconnects instead
                    // of closing.
                    if (response.StatusCode == HttpStatusCode.InternalServerError ||
                        response.StatusCode == HttpStatusCode.BadGateway ||
                        response.StatusCode == HttpStatusCode.ServiceUnavailable ||
                        response.StatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        if (await DispatchError(response.StatusCode, null))
                        {
                            return;
                        }
                        continue;
                    }

                    else if (response.StatusCode == HttpStatusCode.Moved || response.StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        // A 301 or 307 without a Location header closes the client. Otherwise the
                        // loop retries at once at the new URL, without any delay.
                        var newUrl = response.Headers.Location;
                        if (response.Headers.Location == null)
                        {
                            TaskExtensions2.ObserveExceptions(CloseAsync(new HttpStatusInfo(response.StatusCode, "Server did not specify the new location")), true);
                            return;
                        }

                        if (response.StatusCode == HttpStatusCode.TemporaryRedirect)
                        {
                            _inactiveUrl = _url;
                        }

                        _url = newUrl;
                        continue;
                    }
                    else if (response.StatusCode != HttpStatusCode.OK)
                    {
                        // Any other non-200 status closes the client and reports that status.
                        TaskExtensions2.ObserveExceptions(CloseAsync(new HttpStatusInfo(response.StatusCode, null)), true);
                        return;
                    }
                    else if (response.Content.Headers.ContentType?.MediaType != "text/event-stream")
                    {
                        // A 200 response with a different media type also closes the client.
                        TaskExtensions2.ObserveExceptions(CloseAsync(new HttpStatusInfo(null, "Did not receive Content-Type text/event-stream")), true);
                        return;
                    }

                    // Open is only set if no close happened while the request was in flight.
                    using (await _asyncLock.LockAsync())
                    {
                        if (State == ConnectionState.Closed)
                        {
                            return;
                        }

                        State = ConnectionState.Open;
                        await RaiseOpen(this, EventArgs.Empty);
                    }

                    // Kept in a field so CloseAsync can dispose it and interrupt the read.
                    _responseStream = await response.Content.ReadAsStreamAsync();
                    using (var eventStreamReader = new StreamReader(_responseStream))
                    {
                        // Per-block state that is reset after each blank line.
                        string eventName = DefaultEventName;
                        var messageBuilder = new StringBuilder(string.Empty);
                        while (!eventStreamReader.EndOfStream)
                        {
                            _disposedToken.ThrowIfCancellationRequested();
                            var line = await eventStreamReader.ReadLineAsync();
                            // A blank line ends a block. For example, "data: a", "data: b", ""
                            // builds "a\nb\n", which is trimmed to "a\nb" and dispatched with the
                            // current event name and last id.
                            if (line == String.Empty)
                            {
                                var message = messageBuilder.ToString();
                                // A block with no data lines dispatches nothing but still resets
                                // the event name.
                                if (message == string.Empty)
                                {
                                    messageBuilder.Clear();
                                    eventName = DefaultEventName;
                                    continue;
                                }
                                // All trailing newlines are removed, so "data: a" followed by
                                // "data:" gives "a\n\n" and then "a".
                                message = message.TrimEnd('\n');

                                await RaiseEvent(this, new ItemEventArgs(message, eventName, _lastEventId, GetOrigin(_url)));

                                messageBuilder.Clear();
                                eventName = DefaultEventName;
                                continue;
                            }

                            // Lines that start with a colon are comments and are skipped.
                            if (line.First() != ':')
                            {
                                // "event: update" gives the field "event" and, after the colon and
                                // leading spaces, the value "update". A line without a colon such
                                // as "data" uses the whole line as the field and an empty value.
                                // Unknown fields fall through the switch and are ignored.
                                int indexOfColon = line.IndexOf(':');
                                string field;
                                if (indexOfColon == -1)
                                {
                                    indexOfColon = line.Length;
                                    field = line;
                                }
                                else
                                {
                                    field = line.Substring(0, indexOfColon);
                                    indexOfColon++;
                                }

                                var value = line.Substring(indexOfColon).TrimStart(' ');
                                switch (field)
                                {
                                    case "event":
                                        eventName = value;
                                        break;
                                    case "data":
                                        messageBuilder.Append(value + '\n');
                                        break;
                                    case "retry":
                                        int.TryParse(value, out _reconnectionTimeMs);
                                        break;
                                    case "id":
                                        if (value.IndexOf('\0') <= 0)
                                        {
                                            _lastEventId = value;
                                        }

                                        break;
                                }
                            }
                        }
                    }

                    // The stream ending normally is handled like an error: a message is raised and
                    // the loop reconnects after the delay.
                    if (await DispatchError(null, null))
                    {
                        return;
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Disposing the stream during close raises this exception; it is swallowed only
                // when a close has been requested, and rethrown otherwise.
                if (_disposeCancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                throw;
            }
            catch (TaskCanceledException) when (_disposedToken.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and goes through the normal reconnect path.
                log.Debug("Unhandled exception: " + ex.Message);
                if (await DispatchError(null, "<unreadable>"))
                {
                    return;
                }
            }
        }
    }

    private static string GetOrigin(Uri uri)
    {
        return uri.Scheme + "://" + uri.Authority;
    }

    /// <summary>
    /// Closed is final: none of the shown code sets any other state after it.
    /// </summary>
    public enum ConnectionState
    {
        Connecting = 0,
        Open = 1,
        Closed = 2
    }
}
