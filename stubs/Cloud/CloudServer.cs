// The cloud's plain stand-in: REST, the session WebSocket and upload storage, answered from a data file.
// Data file conventions (one JSON object):
//   "{Api}/{Operation}": the answer of /v3/{Api}/{Operation} (any JSON, status 200); "{Api}/{Operation}?name=value&..."
//       answers instead when the request's query holds those values (e.g. one detail per item name). An object holding only
//       "status" (a number) and "body" answers with that status and body: {"status": 401, "body": {"name": "SessionInvalid"}}.
//   "homeMap": {"apps": [...], "devices": [...], "studioSoftDevices": [...], "bridges": [...]}, pushed on open
//       as {"data": {"type": "homeMap", ...}} after {"data": {"type": "hello"}}.
//   "ws:{type}": fields merged into the answer {"data": {"responseId": ...}} of a request frame of that type;
//       its "events" (a list of whole frames) are pushed after the answer and are not merged.
// No entry: {} with 200. EntryPoints/GetSessionEntryPoint answers this server's own WebSocket address.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud
{
    public sealed class CloudServer : IDisposable
    {
        readonly JObject data;
        readonly TextWriter log;
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> sockets = new ConcurrentDictionary<WebSocket, SemaphoreSlim>();

        public string BaseAddress { get; private set; }

        public CloudServer(JObject data, TextWriter log)
        {
            this.data = data;
            this.log = log;
        }

        /// <summary>Serves on 127.0.0.1:port (0: a free port) and returns the base address.</summary>
        public string Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseAddress = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(AcceptAsync);
            return BaseAddress;
        }

        /// <summary>Sends one frame to every connected app.</summary>
        public async Task Push(string frame)
        {
            if (sockets.IsEmpty)
                Log("no app connected: not pushed");
            foreach (var ws in sockets.Keys)
                await SendAsync(ws, frame);
        }

        public void Dispose()
        {
            foreach (var ws in sockets.Keys)
                ws.Abort();
            listener.Close();
        }

        void Log(string line)
        {
            lock (log)
                log.WriteLine(line.Replace("\r", "").Replace("\n", " "));
        }

        async Task AcceptAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => HandleAsync(ctx));
            }
        }

        async Task HandleAsync(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            try
            {
                if (req.IsWebSocketRequest)
                {
                    await SessionAsync(ctx);
                    return;
                }
                var body = new MemoryStream();
                await req.InputStream.CopyToAsync(body);
                var path = req.Url.AbsolutePath;
                // Every request outside /v3/ gets an empty 200, whatever its method, and its body
                // is not stored; S3, whose chunked-upload header this reads, answers a PUT with an
                // ETag header and a GET with the stored object.
                if (!path.StartsWith("/v3/"))
                {
                    // A signed-in-chunks body (aws-chunked) names the size of what it carries.
                    Log($"upload {req.HttpMethod} {path} {req.Headers["x-amz-decoded-content-length"] ?? body.Length.ToString()} bytes");
                    ctx.Response.ContentLength64 = 0;
                    ctx.Response.Close();
                    return;
                }
                Log($"{req.HttpMethod} {path}{req.Url.Query} {Encoding.UTF8.GetString(body.ToArray())}");
                var key = path.Substring(4);
                var entry = key == "EntryPoints/GetSessionEntryPoint"
                    ? new JObject { ["uri"] = "ws" + BaseAddress.Substring(4) }
                    : data.Properties().FirstOrDefault(p => p.Name.StartsWith(key + "?") && p.Name.Substring(key.Length + 1).Split('&')
                        .All(q => req.QueryString[q.Split('=')[0]] == q.Substring(q.IndexOf('=') + 1)))?.Value ?? data[key] ?? new JObject();
                int status = 200;
                if (entry is JObject o && o["status"]?.Type == JTokenType.Integer && o.Properties().All(p => p.Name == "status" || p.Name == "body"))
                {
                    status = (int)o["status"];
                    entry = o["body"];
                }
                var bytes = Encoding.UTF8.GetBytes(entry?.ToString(Formatting.None) ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception e)
            {
                Log($"error {req.HttpMethod} {req.Url.AbsolutePath}: {e.Message}");
                ctx.Response.Abort();
            }
        }

        async Task SessionAsync(HttpListenerContext ctx)
        {
            var auth = ctx.Request.Headers["Authorization"];
            Log($"session {ctx.Request.Url.AbsolutePath} {auth}");
            if (auth == null || !auth.StartsWith("Bearer "))
            {
                ctx.Response.StatusCode = 401;
                ctx.Response.Close();
                return;
            }
            var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
            sockets[ws] = new SemaphoreSlim(1, 1);
            try
            {
                await SendAsync(ws, "{\"data\":{\"type\":\"hello\"}}");
                var homeMap = new JObject { ["type"] = "homeMap" };
                homeMap.Merge(data["homeMap"]);
                await SendAsync(ws, new JObject { ["data"] = homeMap }.ToString(Formatting.None));

                var buffer = new byte[16384];
                while (ws.State == WebSocketState.Open)
                {
                    var text = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Write(buffer, 0, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        Log($"session closed {ws.CloseStatus} {ws.CloseStatusDescription}");
                        await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, ws.CloseStatusDescription, CancellationToken.None);
                        break;
                    }
                    var frame = Encoding.UTF8.GetString(text.ToArray());
                    Log("frame " + frame);
                    await AnswerAsync(ws, frame);
                }
            }
            catch (Exception e)
            {
                Log("session ended: " + e.Message);
            }
            finally
            {
                sockets.TryRemove(ws, out _);
                ws.Dispose();
            }
        }

        async Task AnswerAsync(WebSocket ws, string frame)
        {
            JObject msg;
            try { msg = JObject.Parse(frame); }
            catch (JsonException) { return; }
            var entry = data["ws:" + (string)msg["data"]?["type"]] as JObject ?? new JObject();
            var requestId = msg["data"]?["requestId"];
            if (requestId != null)
            {
                var answer = new JObject { ["responseId"] = requestId };
                foreach (var p in entry.Properties().Where(p => p.Name != "events"))
                    answer[p.Name] = p.Value.DeepClone();
                await SendAsync(ws, new JObject { ["data"] = answer }.ToString(Formatting.None));
            }
            foreach (var e in entry["events"] as JArray ?? new JArray())
                await SendAsync(ws, e.ToString(Formatting.None));
        }

        async Task SendAsync(WebSocket ws, string frame)
        {
            if (!sockets.TryGetValue(ws, out var gate))
                return;
            await gate.WaitAsync();
            try
            {
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(frame)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                Log("push failed: " + e.Message);
            }
            finally
            {
                gate.Release();
            }
        }
    }
}
