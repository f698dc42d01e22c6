using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

internal partial class DeviceClient
{
    /// <summary>
    /// Protocol commands sent to this device go through RouteCommandAsync.
    /// </summary>
    protected override Task<JToken> DispatchAsync(ExecPanelProtocolCmdCommand command)
    {
        return RouteCommandAsync (command);
    }

    /// <summary>
    /// Starting the device starts its receive loop (see Initialize) before the work of the base.
    /// </summary>
    protected override Task StartAsync()
    {
        Initialize ();
        return base.StartAsync ();
    }

    /// <summary>
    /// An HTTP exchange through the protocol's transport: the routed parameter is the URL, the
    /// command name the method; optional headers and a text body go out with it. The answer
    /// carries the status, the headers and the body as text, whatever the status.
    /// </summary>
    /// <returns>The response.</returns>
    /// <param name="command">Arguments.</param>
    private async Task<JToken> HandleMessageAsync(ExecPanelProtocolCmdCommand command)
    {
        var request = new HttpRequest ((string)command.CmdParams [ResourceStrings.Lookup (21902)]) {
            Method = command.CmdName
        };
        if (command.CmdParams ["headers"] is JObject headers) {
            foreach (var header in headers)
                request.Headers [header.Key] = (string)header.Value;
        }
        var body = (string)command.CmdParams ["body"];
        if (body != null)
            request.Body = Encoding.UTF8.GetBytes (body);
        HttpResponse response = await Transport.SendRequestAsync (request, ShutdownSource.Token);
        return new JObject {
            ["status"] = response.Code,
            ["headers"] = JObject.FromObject (response.Headers),
            ["body"] = response.Body == null ? null : Encoding.UTF8.GetString (response.Body)
        };
    }

    /// <summary>
    /// Dispatches the device's own commands by name; any other name goes to the base, which
    /// rejects it unless a subclass serves it.
    /// </summary>
    /// <returns>The command's result.</returns>
    /// <param name="command">Arguments.</param>
    private Task<JToken> HandleStandardAsync(ExecPanelProtocolCmdCommand command)
    {
        string name = command.CmdName;
        if (name == "subscribe")
            return SubscribeHost (command);
        if (name == "unsubscribe")
            return Unsubscribe (command);
        if (name == "interfaces")
            return BuildServiceTable (command);
        return base.DispatchAsync (command);
    }

    /// <summary>
    /// A request on one of the subscription routes: queued for the receive loop, waiting while
    /// the queue is full.
    /// </summary>
    private Task HandleHttpRequestAsync(HttpParser.EventArgs2<HttpMessage> e)
    {
        return this.incomingQueue.AddAsync (new PacketMessage (DeviceId, e.Value), this.ShutdownSource.Token);
    }

    /// <summary>
    /// Sends on the queued requests one at a time until cancelled; a failed post is logged and
    /// the loop goes on.
    /// </summary>
    private async Task RunLoopAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested) {
            PacketMessage packet;
            try {
                packet = await this.incomingQueue.TakeAsync (token);
            } catch (OperationCanceledException) {
                return;
            }
            try {
                await PostAsync (packet);
            } catch (Exception ex) {
                Log.Warning (ex.ToString ());
            }
        }
    }

    /// <summary>
    /// Ends the device's LAN work: the receive loop stops, pending requests are cancelled and
    /// every subscription route is removed. A later start begins afresh.
    /// </summary>
    public async Task CloseAsync()
    {
        if (this.isRunning) {
            this.isRunning = false;
            this.receiveCancellation.Cancel ();
            this.ShutdownSource.Cancel ();
            await this.receiveTask;
        }
        lock (knownUris) {
            foreach (Uri uri in knownUris)
                Channel.RemoveRouteByUri (uri);
            knownUris.Clear ();
        }
    }

    /// <summary>
    /// The phone's local addresses changed: subscription routes built on a removed address can no
    /// longer be reached, so they are removed; the subscriber asks again for a new one.
    /// </summary>
    public Task UpdateAddressesAsync(List<IPAddress> added, List<IPAddress> removed)
    {
        lock (knownUris) {
            foreach (Uri uri in knownUris.Where (u => IPAddress.TryParse (u.Host, out IPAddress host) && removed.Contains (host)).ToList ()) {
                knownUris.Remove (uri);
                Log.Debug (ResourceStrings.Lookup (21845) + uri);
                Channel.RemoveRouteByUri (uri);
            }
        }
        return Task.CompletedTask;
    }
}
