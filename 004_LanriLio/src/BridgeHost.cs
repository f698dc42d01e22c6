/*
 * Wraps an HttpSocketServer so that requests reach async handlers chosen by HTTP method and exact
 * path, and other requests are answered with a bare status and the socket closed. The constructor
 * subscribes three listener events: one checks only the method, one checks method and path, and
 * one takes the full parsed message. The first two can reject an unknown method or route with 404
 * and set e.Continue to false. The last rejects any request with a body with 400, looks the route
 * up once more and awaits the handler. All access to the shared RouteTable goes through a lock on
 * the routes object.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LanriLio.Util;

/// <summary>
/// Routes requests by method and full path, always under the "/talratix" prefix, and answers rejected
/// requests with a bare status line and an empty body.
/// </summary>
class BridgeHost
{
    private static readonly Logger _logger = Logger.GetInstance(MethodBase.GetCurrentMethod().DeclaringType.FullName,
        LoggerInitMessage.NotFirstInstance);

    /// <summary>
    /// Two-level lookup: method first, then exact path. Paths are matched verbatim, so "/talratix/a"
    /// and "/talratix/a/" are different routes.
    /// </summary>
    private class RouteTable
    {
        /// <summary>
        /// Outer key is the method and inner key the full path including "/talratix". An inner
        /// dictionary is created on the first registration for a method.
        /// </summary>
        private Dictionary<SlotIndex, Dictionary<string, Func<HttpParser.EventArgs2<HttpMessage>, Task>>>
            _listeners = new Dictionary<SlotIndex, Dictionary<string, Func<HttpParser.EventArgs2<HttpMessage>, Task>>>();

        /// <summary>
        /// Returns false for a duplicate method and path pair and keeps the existing handler
        /// instead of replacing it.
        /// </summary>
        public bool Register(SlotIndex method, string directory, Func<HttpParser.EventArgs2<HttpMessage>, Task> events)
        {
            if (!_listeners.TryGetValue(method, out var dictionary))
            {
                dictionary = new Dictionary<string, Func<HttpParser.EventArgs2<HttpMessage>, Task>>();
                _listeners[method] = dictionary;
            }

            if (dictionary.ContainsKey(directory))
            {
                return false;
            }

            dictionary.Add(directory, events);
            return true;
        }

        public bool Unregister(SlotIndex method, string directory)
        {
            if (!_listeners.TryGetValue(method, out var m)) return false;
            // The inner dictionary stays even when its last path is removed, so HasMethod still
            // returns true for that method afterwards.
            return m.Remove(directory);
        }

        public void Clear() => _listeners.Clear();
        public bool HasMethod(SlotIndex method) => _listeners.ContainsKey(method);

        public Func<HttpParser.EventArgs2<HttpMessage>, Task> FindHandler(SlotIndex method, string directory)
        {
            if (!_listeners.TryGetValue(method, out var m)) return null;
            // TryGetValue leaves handler null on a miss, so callers treat null as "no route".
            m.TryGetValue(directory, out var handler);
            return handler;
        }
    }

    private HttpSocketServer listener;
    private RouteTable routes;
    private const string ServerPath = "/talratix";

    public int Port => listener.Port;

    public BridgeHost(int port = 0)
    {
        this.routes = new RouteTable();
        this.listener = new HttpSocketServer(port);
        this.listener.ClientConnected += OnClientConnected;
        this.listener.DataReceived += OnRouteRequested;
        this.listener.SlotReceived += OnMethodRequested;
    }


    public Task<bool> StartAsync() => this.listener.StartAsync();
    public Task StopAsync() => this.listener.StopAsync();

    /// <summary>
    /// Errors are logged and swallowed, so callers such as CloseWithStatus go on to shut down the
    /// socket even after a failed send.
    /// </summary>
    protected void SendBytes(ref Socket s, byte[] responseBytes)
    {
        try
        {
            if (s.Connected)
            {
                if (s.Send(responseBytes, responseBytes.Length, 0) == -1)
                {
                    _logger.Warning("Socket error cannot send packet");
                }
            }
            else
            {
                _logger.Info("Connection lost.");
            }
        }
        catch (Exception e)
        {
            _logger.Warning("Socket error:\r\n  {0}", e);
        }
    }

    /// <summary>
    /// For status 404 and length 0 this sends "HTTP/1.0 404\r\nContent-Length: 0\r\n\r\n": a status
    /// line with no reason phrase, followed by an empty body.
    /// </summary>
    protected void SendHttpResponse(ref Socket s, int statusCode, int expectedLength)
    {
        var sb = new StringBuilder();
        sb.Append("HTTP/1.0 " + statusCode + "\r\n");
        sb.Append("Content-Length: " + expectedLength + "\r\n");
        sb.Append("\r\n");
        var reject = Encoding.ASCII.GetBytes(sb.ToString());
        SendBytes(ref s, reject);
    }

    public void ClearRoutes()
    {
        lock (this.routes)
        {
            routes.Clear();
        }
    }

    /// <summary>
    /// A missing leading slash is added and the prefix prepended, so "x" and "/x" both register
    /// "/talratix/x".
    /// </summary>
    public bool AddRoute(SlotIndex methodType, string filePath,
        Func<HttpParser.EventArgs2<HttpMessage>, Task> events)
    {
        // Normalises the path the same way as RemoveRoute, so a path registered as "x" can be
        // removed as "/x".
        if (!filePath.StartsWith("/"))
        {
            filePath = "/" + filePath;
        }

        lock (this.routes)
        {
            return routes.Register(methodType, ServerPath + filePath, events);
        }
    }

    public bool RemoveRoute(SlotIndex methodType, string filePath)
    {
        if (!filePath.StartsWith("/"))
        {
            filePath = "/" + filePath;
        }

        lock (this.routes)
        {
            return routes.Unregister(methodType, ServerPath + filePath);
        }
    }

    public Uri BuildUri(IPAddress context, string path = null)
    {
        var ip = listener.Listener.LocalEndpoint as IPEndPoint;
        // IPv6 literals must be bracketed in a URI so that their colons are not read as the port
        // separator.
        var host = context.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + context + "]" : context.ToString();
        return
            new Uri(Uri.UriSchemeHttp + Uri.SchemeDelimiter + host + ":" + ip.Port + ServerPath +
                    (path == null ? "" : path));
    }

    private void OnMethodRequested(object sender, HttpParser.EventArgs2<SlotIndex> e)
    {
        lock (this.routes)
        {
            // Rejects the request as soon as its method has no routes, before the path is checked.
            if (!this.routes.HasMethod(e.Value))
            {
                e.Continue = false;
                var socket = e.Sender as Socket;
                this.CloseWithStatus(ref socket, 404);
            }
        }
    }

    private void OnRouteRequested(object sender, HttpParser.EventArgs2<Tuple<SlotIndex, string>> e)
    {
        lock (this.routes)
        {
            var listenerFunc = this.routes.FindHandler(e.Value.Item1, e.Value.Item2);
            if (listenerFunc == null)
            {
                e.Continue = false;
                var socket = e.Sender as Socket;
                this.CloseWithStatus(ref socket, 404);
            }
        }
    }

    /// <summary>
    /// Because this handler is async void, exceptions can't reach the caller, so the catch logs
    /// every failure from the checks and from the awaited handler.
    /// </summary>
    private async void OnClientConnected(object sender, HttpParser.EventArgs2<HttpMessage> e)
    {
        try
        {
            var request = e.Value;
            var socket = e.Sender as Socket;
            // Only bodiless requests are routed; any positive Content-Length is answered with 400
            // before the route lookup.
            if (request.ContentLength > 0)
            {
                this.CloseWithStatus(ref socket, 400);
                return;
            }

            Func<HttpParser.EventArgs2<HttpMessage>, Task> listenerFunc;
            // The lock covers only the lookup. The handler is awaited outside it, so a slow
            // handler doesn't block route changes or other lookups.
            lock (this.routes)
            {
                // LocalPath has no query string, so "/talratix/x?a=1" matches the route
                // "/talratix/x".
                listenerFunc = this.routes.FindHandler(request.Request, request.Uri.LocalPath);
                if (listenerFunc == null)
                {
                    this.CloseWithStatus(ref socket, 404);
                    return;
                }
            }

            await listenerFunc(e);
        }
        catch (Exception err)
        {
            _logger.Error("Exception thrown during event handler:\n" + err);
        }
    }

    /// <summary>
    /// Sends an empty-bodied response, then shuts down both directions and closes the socket, so
    /// the caller must not use s afterwards.
    /// </summary>
    public void CloseWithStatus(ref Socket s, int statusCode)
    {
        this.SendHttpResponse(ref s, statusCode, 0);
        s.Shutdown(SocketShutdown.Both);
        s.Close();
    }
}
