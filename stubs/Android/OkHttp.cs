// Stand-in for the OkHttp3/Okio bindings (Square.OkHttp3, Square.OkIO): HTTP calls hand on to System.Net.Http
// (HttpClient) and WebSockets to System.Net.WebSockets (ClientWebSocket), with OkHttp's listener order: OnOpen,
// OnMessage..., OnClosing (peer's close frame), OnClosed, or OnFailure. A HostnameVerifier set on the client
// decides on the server's certificate chain, as it does on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Square.OkIO
{
    public sealed class ByteString : Java.Lang.Object
    {
        readonly byte[] _b;
        ByteString(byte[] b) { _b = b; }
        public static ByteString Of(params byte[] data) => new ByteString((byte[])data.Clone());
        public static ByteString EncodeUtf8(string s) => new ByteString(System.Text.Encoding.UTF8.GetBytes(s));
        public byte[] ToByteArray() => (byte[])_b.Clone();
        public string Utf8() => System.Text.Encoding.UTF8.GetString(_b);
        public int Size() => _b.Length;
    }
}

namespace Javax.Net.Ssl
{
    public interface ISSLSession : IJavaObject { Javax.Security.Cert.X509Certificate[] GetPeerCertificateChain(); string PeerHost { get; } }
    public interface IHostnameVerifier : IJavaObject { bool Verify(string hostname, ISSLSession session); }

    sealed class SslSession : Java.Lang.Object, ISSLSession
    {
        readonly Javax.Security.Cert.X509Certificate[] _chain;
        public SslSession(string host, X509Certificate cert, X509Chain chain)
        {
            PeerHost = host;
            var certs = chain?.ChainElements.Select(e => e.Certificate.RawData).ToList() ?? new List<byte[]>();
            if (certs.Count == 0 && cert != null) certs.Add(cert.GetRawCertData());
            _chain = certs.Select(c => new Javax.Security.Cert.X509Certificate(c)).ToArray();
        }
        public string PeerHost { get; }
        public Javax.Security.Cert.X509Certificate[] GetPeerCertificateChain() => _chain;
    }
}

namespace Javax.Security.Cert
{
    public class X509Certificate : Java.Lang.Object
    {
        readonly byte[] _der;
        public X509Certificate(byte[] der) { _der = der; }
        public byte[] GetEncoded() => (byte[])_der.Clone();
    }
}

namespace Square.OkHttp3
{
    using Square.OkIO;

    public sealed class MediaType : Java.Lang.Object
    {
        readonly string _s; MediaType(string s) { _s = s; }
        /// <summary>
        /// Any non-null text gives a MediaType here, while OkHttp's Parse gives null for a
        /// malformed type.
        /// </summary>
        public static MediaType Parse(string s) => s == null ? null : new MediaType(s);
        public override string ToString() => _s;
    }

    public class RequestBody : Java.Lang.Object
    {
        internal byte[] Bytes; internal MediaType Type;
        public static RequestBody Create(MediaType type, byte[] content) => new RequestBody { Bytes = content, Type = type };
        public static RequestBody Create(MediaType type, string content) => new RequestBody { Bytes = System.Text.Encoding.UTF8.GetBytes(content), Type = type };
    }

    public sealed class Headers : Java.Lang.Object
    {
        readonly List<(string name, string value)> _h;
        internal Headers(List<(string, string)> h) { _h = h; }
        public int Size() => _h.Count;
        public string Name(int i) => _h[i].name;
        public string Value(int i) => _h[i].value;
        public IList<string> Values(string name) => _h.Where(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase)).Select(x => x.value).ToList();
        public string Get(string name) => _h.LastOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase)).value;
    }

    public sealed class Request : Java.Lang.Object
    {
        internal string Url, Method = "GET"; internal RequestBody Body; internal readonly List<(string, string)> HeaderList = new();
        public string Header(string name) => new Headers(HeaderList).Get(name);
        public Headers Headers() => new Headers(HeaderList);
        public class Builder : Java.Lang.Object
        {
            readonly Request _r = new();
            public Builder Url(string url) { _r.Url = url; return this; }
            public Builder AddHeader(string name, string value) { _r.HeaderList.Add((name, value)); return this; }
            public Builder Header(string name, string value) { _r.HeaderList.RemoveAll(h => string.Equals(h.Item1, name, StringComparison.OrdinalIgnoreCase)); _r.HeaderList.Add((name, value)); return this; }
            /// <summary>
            /// This stub takes any method and body pair, while OkHttp throws when POST or PUT has
            /// no body or GET has one.
            /// </summary>
            public Builder Method(string method, RequestBody body) { _r.Method = method; _r.Body = body; return this; }
            public Builder Get() => Method("GET", null);
            public Builder Post(RequestBody body) => Method("POST", body);
            public Builder Put(RequestBody body) => Method("PUT", body);
            public Builder Delete() => Method("DELETE", null);
            /// <summary>
            /// Gives the builder's own Request, so later builder calls still change it. OkHttp
            /// builds a new immutable Request and throws when no URL was set.
            /// </summary>
            public Request Build() => _r;
        }
    }

    public sealed class ResponseBody : Java.Lang.Object, Java.IO.ICloseable
    {
        readonly byte[] _b;
        internal ResponseBody(byte[] b) { _b = b; }
        /// <summary>
        /// The bytes can be read any number of times here, while an OkHttp body can be consumed
        /// only once.
        /// </summary>
        public byte[] Bytes() => _b;
        public Task<byte[]> BytesAsync() => Task.FromResult(_b);
        public string String() => System.Text.Encoding.UTF8.GetString(_b);
        public Task<string> StringAsync() => Task.FromResult(String());
        public void Close() { }
    }

    public sealed class Response : Java.Lang.Object, Java.IO.ICloseable
    {
        readonly int _code; readonly string _message; readonly Headers _headers; readonly ResponseBody _body;
        internal Response(int code, string message, Headers headers, ResponseBody body) { _code = code; _message = message; _headers = headers; _body = body; }
        public int Code() => _code;
        public string Message() => _message;
        public bool IsSuccessful => _code >= 200 && _code < 300;
        public Headers Headers() => _headers;
        public string Header(string name) => _headers.Get(name);
        public ResponseBody Body() => _body;
        public void Close() { }
    }

    public sealed class ConnectionSpec : Java.Lang.Object
    {
        public static readonly ConnectionSpec ModernTls = new();
        public static readonly ConnectionSpec CompatibleTls = new();
        public static readonly ConnectionSpec Cleartext = new();
        public class Builder : Java.Lang.Object
        {
            public Builder(ConnectionSpec spec) { }
            public Builder AllEnabledTlsVersions() => this;
            public Builder AllEnabledCipherSuites() => this;
            /// <summary>
            /// Ignores the settings and gives a blank spec, while OkHttp builds the spec from them.
            /// </summary>
            public ConnectionSpec Build() => new ConnectionSpec();
        }
    }

    public interface ICall : IJavaObject
    {
        Response Execute();
        Task<Response> ExecuteAsync();
        void Cancel();
        bool IsCanceled { get; }
        Request Request();
    }

    public interface IWebSocket : IJavaObject
    {
        bool Send(string text);
        bool Send(ByteString bytes);
        bool Close(int code, string reason);
        void Cancel();
        Request Request();
        long QueueSize();
    }

    public abstract class WebSocketListener : Java.Lang.Object
    {
        public virtual void OnOpen(IWebSocket webSocket, Response response) { }
        public virtual void OnMessage(IWebSocket webSocket, string text) { }
        public virtual void OnMessage(IWebSocket webSocket, ByteString bytes) { }
        public virtual void OnClosing(IWebSocket webSocket, int code, string reason) { }
        public virtual void OnClosed(IWebSocket webSocket, int code, string reason) { }
        public virtual void OnFailure(IWebSocket webSocket, Java.Lang.Throwable t, Response response) { }
    }

    public class OkHttpClient : Java.Lang.Object
    {
        /// <summary>
        /// ReadTimeout and WriteTimeout are stored but never applied in this stub, while OkHttp
        /// enforces both.
        /// </summary>
        internal TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10), ReadTimeout = TimeSpan.FromSeconds(10), WriteTimeout = TimeSpan.FromSeconds(10);
        internal bool Follow = true;
        internal Func<string, Javax.Net.Ssl.ISSLSession, bool> Verifier;
        HttpClient _http;

        public OkHttpClient() { }
        public Builder NewBuilder() => new Builder(this);
        public ICall NewCall(Request request) => new Call(this, request);
        public IWebSocket NewWebSocket(Request request, WebSocketListener listener) { var ws = new WebSocket(this, request, listener); ws.Start(); return ws; }

        internal bool CheckCertificate(string host, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
            => Verifier == null ? errors == SslPolicyErrors.None : Verifier(host, new Javax.Net.Ssl.SslSession(host, cert, chain));

        internal HttpClient Http
        {
            get
            {
                lock (this)
                {
                    if (_http != null) return _http;
                    var h = new SocketsHttpHandler { AllowAutoRedirect = Follow, UseCookies = false };
                    if (ConnectTimeout > TimeSpan.Zero) h.ConnectTimeout = ConnectTimeout;
                    h.SslOptions.RemoteCertificateValidationCallback = (s, cert, chain, errors) => CheckCertificate(((SslStream)s).TargetHostName, cert, chain, errors);
                    return _http = new HttpClient(h) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
                }
            }
        }

        static TimeSpan Span(long v, TimeUnit unit) => unit switch
        {
            TimeUnit.Milliseconds => TimeSpan.FromMilliseconds(v),
            TimeUnit.Seconds => TimeSpan.FromSeconds(v),
            TimeUnit.Minutes => TimeSpan.FromMinutes(v),
            _ => TimeSpan.FromMilliseconds(v),
        };

        public class Builder : Java.Lang.Object
        {
            readonly OkHttpClient _c = new();
            public Builder() { }
            internal Builder(OkHttpClient from) { _c.ConnectTimeout = from.ConnectTimeout; _c.ReadTimeout = from.ReadTimeout; _c.WriteTimeout = from.WriteTimeout; _c.Follow = from.Follow; _c.Verifier = from.Verifier; }
            public Builder ConnectTimeout(long v, TimeUnit unit) { _c.ConnectTimeout = Span(v, unit); return this; }
            public Builder ReadTimeout(long v, TimeUnit unit) { _c.ReadTimeout = Span(v, unit); return this; }
            public Builder WriteTimeout(long v, TimeUnit unit) { _c.WriteTimeout = Span(v, unit); return this; }
            /// <summary>
            /// Retry, socket factory, connection specs and interceptors are ignored here, while
            /// OkHttp applies each.
            /// </summary>
            public Builder RetryOnConnectionFailure(bool retry) => this;
            public Builder FollowRedirects(bool follow) { _c.Follow = follow; return this; }
            public Builder SocketFactory(Javax.Net.SocketFactory factory) => this;
            public Builder ConnectionSpecs(IList<ConnectionSpec> specs) => this;
            public Builder HostnameVerifier(Func<string, Javax.Net.Ssl.ISSLSession, bool> verifier) { _c.Verifier = verifier; return this; }
            public Builder HostnameVerifier(Javax.Net.Ssl.IHostnameVerifier verifier) { _c.Verifier = verifier.Verify; return this; }
            public Builder AddInterceptor(IInterceptor interceptor) => this;
            public OkHttpClient Build() => _c;
        }
    }

    public interface IInterceptor : IJavaObject { }

    sealed class Call : Java.Lang.Object, ICall
    {
        readonly OkHttpClient _client; readonly Request _request; readonly CancellationTokenSource _cts = new();
        public Call(OkHttpClient c, Request r) { _client = c; _request = r; }
        public bool IsCanceled => _cts.IsCancellationRequested;
        public void Cancel() => _cts.Cancel();
        public Request Request() => _request;
        /// <summary>
        /// A Call can be executed more than once here, while OkHttp throws when a call is executed
        /// twice.
        /// </summary>
        public Response Execute() => ExecuteAsync().GetAwaiter().GetResult();
        public async Task<Response> ExecuteAsync()
        {
            var msg = new HttpRequestMessage(new HttpMethod(_request.Method), _request.Url);
            if (_request.Body != null)
            {
                msg.Content = new ByteArrayContent(_request.Body.Bytes);
                if (_request.Body.Type != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", _request.Body.Type.ToString());
            }
            foreach (var (n, v) in _request.HeaderList)
                if (!msg.Headers.TryAddWithoutValidation(n, v)) { msg.Content ??= new ByteArrayContent(new byte[0]); msg.Content.Headers.TryAddWithoutValidation(n, v); }
            try
            {
                using var resp = await _client.Http.SendAsync(msg, _cts.Token);
                var body = await resp.Content.ReadAsByteArrayAsync(_cts.Token);
                var headers = resp.Headers.Concat(resp.Content.Headers).SelectMany(h => h.Value.Select(v => (h.Key, v))).ToList();
                return new Response((int)resp.StatusCode, resp.ReasonPhrase, new Headers(headers), new ResponseBody(body));
            }
            catch (OperationCanceledException) when (_cts.IsCancellationRequested) { throw new Java.IO.IOException("Canceled"); }
            catch (HttpRequestException e) { throw new Java.IO.IOException(e.Message); }
        }
    }

    /// <summary>An OkHttp WebSocket over ClientWebSocket.</summary>
    sealed class WebSocket : Java.Lang.Object, IWebSocket
    {
        readonly OkHttpClient _client; readonly Request _request; readonly WebSocketListener _listener;
        readonly ClientWebSocket _ws = new();
        readonly SemaphoreSlim _sendLock = new(1, 1);
        readonly CancellationTokenSource _cts = new();
        int _queued; bool _closeSent, _closeReceived, _failed, _closedRaised;
        (int code, string reason) _peerClose;

        public WebSocket(OkHttpClient c, Request r, WebSocketListener l) { _client = c; _request = r; _listener = l; }
        public Request Request() => _request;
        public long QueueSize() => _queued;

        static readonly HashSet<WebSocket> Open = new();
        /// <summary>The process ends: its sockets close, and no listener hears of it.</summary>
        internal static void EndAll() { List<WebSocket> all; lock (Open) { all = Open.ToList(); Open.Clear(); } foreach (var w in all) { lock (w) w._failed = true; w._cts.Cancel(); w._ws.Abort(); } }

        internal void Start()
        {
            lock (Open) Open.Add(this);
            foreach (var (n, v) in _request.HeaderList)
            {
                if (string.Equals(n, "Sec-WebSocket-Protocol", StringComparison.OrdinalIgnoreCase))
                    foreach (var p in v.Split(',').Select(x => x.Trim()).Where(x => x != "")) _ws.Options.AddSubProtocol(p);
                else _ws.Options.SetRequestHeader(n, v);
            }
            _ws.Options.RemoteCertificateValidationCallback = (s, cert, chain, errors) => _client.CheckCertificate(new System.Uri(_request.Url).Host, cert, chain, errors);
            Task.Run(RunAsync);
        }

        async Task RunAsync()
        {
            try
            {
                var url = _request.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? "ws" + _request.Url.Substring(4) : _request.Url;
                using (var connect = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token))
                {
                    if (_client.ConnectTimeout > TimeSpan.Zero) connect.CancelAfter(_client.ConnectTimeout);
                    await _ws.ConnectAsync(new System.Uri(url), connect.Token);
                }
                var headers = new List<(string, string)>();
                if (_ws.SubProtocol != null) headers.Add(("Sec-WebSocket-Protocol", _ws.SubProtocol));
                _listener.OnOpen(this, new Response(101, "Switching Protocols", new Headers(headers), null));

                var buffer = new byte[16384];
                while (true)
                {
                    using var ms = new System.IO.MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
                        ms.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        _closeReceived = true;
                        _peerClose = ((int)(_ws.CloseStatus ?? WebSocketCloseStatus.Empty), _ws.CloseStatusDescription ?? "");
                        _listener.OnClosing(this, _peerClose.code, _peerClose.reason);
                        if (_closeSent) RaiseClosed();
                        return;
                    }
                    if (r.MessageType == WebSocketMessageType.Text) _listener.OnMessage(this, System.Text.Encoding.UTF8.GetString(ms.ToArray()));
                    else _listener.OnMessage(this, ByteString.Of(ms.ToArray()));
                }
            }
            catch (System.Exception e) { Fail(e); }
            finally { lock (Open) Open.Remove(this); }
        }

        void RaiseClosed()
        {
            lock (this) { if (_closedRaised || _failed) return; _closedRaised = true; }
            _listener.OnClosed(this, _peerClose.code, _peerClose.reason);
        }

        void Fail(System.Exception e)
        {
            lock (this) { if (_failed || _closedRaised) return; _failed = true; }
            _ws.Abort();
            _listener.OnFailure(this, e as Java.Lang.Throwable ?? new Java.IO.IOException(e.Message), null);
        }

        bool Enqueue(Func<Task> send, int size)
        {
            lock (this) { if (_closeSent || _failed) return false; _queued += size; }
            Task.Run(async () =>
            {
                await _sendLock.WaitAsync();
                try { await send(); }
                catch (System.Exception e) { Fail(e); }
                finally { Interlocked.Add(ref _queued, -size); _sendLock.Release(); }
            });
            return true;
        }

        public bool Send(string text)
        {
            var b = System.Text.Encoding.UTF8.GetBytes(text);
            // The queue has no cap here, while OkHttp's Send returns false once 16 MiB are queued.
            return Enqueue(() => _ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, _cts.Token), b.Length);
        }
        public bool Send(ByteString bytes)
        {
            var b = bytes.ToByteArray();
            return Enqueue(() => _ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Binary, true, _cts.Token), b.Length);
        }
        public bool Close(int code, string reason)
        {
            lock (this) { if (_closeSent || _failed) return false; }
            var ok = Enqueue(async () =>
            {
                await _ws.CloseOutputAsync((WebSocketCloseStatus)code, reason, _cts.Token);
                if (_closeReceived) RaiseClosed();
            }, 0);
            lock (this) _closeSent = true;
            return ok;
        }
        public void Cancel() { _cts.Cancel(); Fail(new Java.IO.IOException("Canceled")); }
        protected override void Dispose(bool disposing) { if (disposing) _ws.Dispose(); base.Dispose(disposing); }
    }
}

namespace Square.OkHttp3.Logging
{
    public class HttpLoggingInterceptor : Java.Lang.Object, IInterceptor
    {
        public enum Level { None, Basic, Headers, Body }
        /// <summary>
        /// The level is ignored and nothing is logged, unlike OkHttp's logging interceptor.
        /// </summary>
        public HttpLoggingInterceptor SetLevel(Level level) => this;
    }
}
