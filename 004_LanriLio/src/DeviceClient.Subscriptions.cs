/*
 * Handles the subscription side of the panel protocol for a device client. A subscribe command
 * resolves the requesting host to an IPv4 address and finds a local address routed toward it. It
 * then registers a random HTTP route on Channel and returns that route's URI, which it also
 * records in knownUris. Unsubscribe drops the URI and its route under the same lock. The remaining
 * members set up the receive loop once, report the physical network interfaces as JSON, and post
 * discovery events as messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Util;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;

internal partial class DeviceClient : DeviceBase
{
    /// <summary>
    /// Gets or sets the HTTP host that serves the registered routes.
    /// </summary>
    /// <value>The host.</value>
    public NetworkHttpClient Host {
        get;
        set;
    }

    /// <summary>
    /// Handle the subscribe event: registers a route on a local address
    /// that the requesting host can reach.
    /// </summary>
    /// <returns>The event result.</returns>
    /// <param name="command">Arguments</param>
    private Task<JToken> SubscribeHost(ExecPanelProtocolCmdCommand command)
    {
        // Stays null if the host parameter is missing, DNS lookup throws, or no IPv4 result comes
        // back, and is then passed to GetRouteAddress as null.
        IPAddress address = null;
        string host = (string)command.CmdParams[ResourceStrings.Lookup (22012)];
        if (host != null) {
            try {
                // Takes the first IPv4 address in resolver order and skips any IPv6 results.
                foreach (IPAddress candidate in Dns.GetHostAddresses (host)) {
                    if (candidate.AddressFamily == AddressFamily.InterNetwork) {
                        address = candidate;
                        break;
                    }
                }
            } catch (SocketException ex) {
                // A lookup failure is only logged, so the command goes on with a null address
                // instead of failing here.
                Log.Warning (ResourceStrings.Lookup (21995), new object[] { host, ex });
            }
        }
        IPAddress localAddress = NetworkAddresses.GetRouteAddress (address);
        // With no local address to offer, the command fails with a TimeoutError whose message
        // includes the host name.
        if (localAddress == null)
            throw new LanriLioException (new TimeoutError (ResourceStrings.Lookup (21766) + host + ResourceStrings.Lookup (12124),
                                  true));
        Uri uri;
        // Adding the route and recording its URI happen under the knownUris lock, the same lock
        // Unsubscribe holds while it removes both, so the two never interleave.
        lock (knownUris) {
            string path = Channel.AddRandomRoute (HandleHttpRequestAsync);
            uri = Channel.BuildUri (localAddress, path);
            knownUris.Add (uri);
        }
        Log.Debug (ResourceStrings.Lookup (21800) + uri);
        return Task.FromResult<JToken> (new JValue (uri.ToString ()));
    }

    /// <summary>
    /// Handle the unsubscribe event.
    /// </summary>
    /// <returns>The event result.</returns>
    /// <param name="command">Arguments.</param>
    private Task<JToken> Unsubscribe(ExecPanelProtocolCmdCommand command)
    {
        // A missing or malformed URI parameter makes the Uri constructor throw before any state
        // changes.
        Uri uri = new Uri ((string)command.CmdParams [ResourceStrings.Lookup (21930)]);
        lock (knownUris) {
            knownUris.Remove (uri);
            Log.Debug (ResourceStrings.Lookup (21845) + uri);
            // The route is removed by URI even when the URI was not in knownUris.
            Channel.RemoveRouteByUri (uri);
        }
        // Success is reported as an undefined JSON value rather than a payload.
        return Task.FromResult<JToken> (JValue.CreateUndefined ());
    }

    private void Initialize()
    {
        // Repeat calls while running return early, so the runner, queue and receive loop are
        // created only once.
        if (this.isRunning)
            return;
        this.taskRunner = new KeyedTaskRunner ();
        this.receiveCancellation = new CancellationTokenSource ();
        // The incoming packet queue is bounded to 100 entries.
        this.incomingQueue = new AsyncCollection<PacketMessage> (new ConcurrentQueue<PacketMessage> (), 100);
        this.receiveTask = this.RunLoopAsync (this.receiveCancellation.Token);
        this.ShutdownSource = new CancellationTokenSource ();
        this.isRunning = true;
    }

    private string TrimAfterLast(string value, char separator)
    {
        // Only a separator at index 1 or later trims the value; a missing separator or one at
        // index 0 returns it whole, e.g. "fe80::1%3" becomes "fe80::1" but "%3" stays as is.
        int index = value.LastIndexOf (separator);
        if (index > 0)
            return value.Substring (0, index);
        return value;
    }

    private string TrimAtPercent(string value)
    {
        return this.TrimAfterLast (value, '%');
    }

    /// <summary>
    /// Lists the active physical network interfaces with their addresses.
    /// </summary>
    /// <returns>The interface table.</returns>
    /// <param name="command">Arguments.</param>
    private Task<JToken> BuildServiceTable(ExecPanelProtocolCmdCommand command)
    {
        JObject result = new JObject ();
        // Protocol must be a DeviceBridgeProtocol here; the as cast yields null otherwise.
        foreach (NetworkInterfaceInfo networkInterface in (Protocol as DeviceBridgeProtocol).Monitor.GetServices ()) {
            // Interfaces that are inactive or not physical are left out of the table entirely.
            if (!networkInterface.IsActive || !NetworkMonitor2.IsPhysical (networkInterface))
                continue;
            JArray addresses = new JArray ();
            foreach (NetworkInterfaceInfo.AddressEntry entry in networkInterface.Addresses) {
                // The "%" scope suffix is dropped from the address, and the last field below
                // appends the prefix length to it.
                string address = TrimAtPercent (entry.Address.ToString ());
                JObject item = new JObject {
                    [ResourceStrings.Lookup (21660)] = address,
                    [ResourceStrings.Lookup (21828)] = entry.Address.AddressFamily == AddressFamily.InterNetworkV6 ? ResourceStrings.Lookup (21592) : ResourceStrings.Lookup (21597),
                    [ResourceStrings.Lookup (21839)] = entry.NetMask.ToString (),
                    [ResourceStrings.Lookup (21879)] = address + ResourceStrings.Lookup (21880) + entry.IPSubnet
                };
                addresses.Add (item);
            }
            // Entries are keyed by interface name, so a later interface with the same name
            // replaces an earlier one.
            result [networkInterface.Name] = addresses;
        }
        return Task.FromResult<JToken> (result);
    }

    private void OnMessageReceived(object sender, MulticastDiscovery.ResponseReceivedEventArgs e)
    {
        var message = new HttpFailureMessage (DeviceId, e.StatusCode, e.Headers, e.Endpoint);
        // The post runs without being awaited, and its exceptions are observed so a failure does
        // not go unhandled.
        TaskExtensions2.ObserveExceptions (base.PostAsync (message), true);
    }

    private void OnServiceFound(object sender, ServiceRecord e)
    {
        TaskExtensions2.ObserveExceptions (base.PostAsync (new ServiceFoundMessage (DeviceId, e)), true);
    }

    public JObject CreateHardwareInfo()
    {
        // Only the hardware id is reported, under a single key.
        return new JObject { [ResourceStrings.Lookup (5730)] = HwId };
    }

    public virtual JObject GetExtraInfo()
    {
        // The base client has no extra info and returns null.
        return null;
    }

    private static readonly Logger Log = Logger.GetInstance (ResourceStrings.Lookup (21886), ResourceStrings.Lookup (7670));

    private void RemoveSubscription(string key)
    {
        this.SubscriptionMap.Remove (key);
    }
}
