using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Talratix.Tests.Cloud
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the cloud tests: answers each request through the handler
    /// (status, JSON body) and records what came in. Stops on Dispose.
    /// </summary>
    internal sealed class CloudListener : IDisposable
    {
        public sealed class Call
        {
            public string Method, Path, Query, Authorization, Body;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Func<Call, (int, string)> handler;
        public ConcurrentQueue<Call> Calls { get; } = new ConcurrentQueue<Call>();
        public string CacheControl { get; set; }
        public string BaseUri { get; }

        public CloudListener(Func<Call, (int, string)> handler)
        {
            this.handler = handler;
            // Binding port 0 lets the OS pick a free loopback port. The probe is stopped only to
            // learn that number, so HttpListener can then claim the port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = "http://127.0.0.1:" + port;
            // HttpListener only accepts prefixes that end in "/".
            listener.Prefixes.Add(BaseUri + "/");
            listener.Start();
            Task.Run(ServeAsync);
        }

        async Task ServeAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // Once Dispose stops and closes the listener, GetContextAsync throws. Returning
                // here is the only way the loop ends.
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                var call = new Call
                {
                    Method = ctx.Request.HttpMethod,
                    Path = ctx.Request.Url.AbsolutePath,
                    Query = ctx.Request.Url.Query,
                    Authorization = ctx.Request.Headers["Authorization"],
                    Body = new StreamReader(ctx.Request.InputStream).ReadToEnd(),
                };
                // The call is queued before the handler runs, so it is recorded even if the
                // handler throws.
                Calls.Enqueue(call);
                var (status, body) = handler(call);
                // A null body from the handler is sent as an empty response.
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                if (CacheControl != null)
                    ctx.Response.Headers["Cache-Control"] = CacheControl;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                // Requests are served one at a time: the next GetContextAsync starts only after
                // this response is closed.
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
