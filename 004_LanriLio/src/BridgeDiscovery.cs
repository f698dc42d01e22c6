/*
 * Finds Hue bridges by asking the N-UPNP discovery service for a list of bridge addresses, then
 * keeps only the bridges that answer with their config. DiscoverAsync calls DiscoverNUpnpBridges,
 * which turns any failure into null. Each parsed IP becomes a HueBridge whose config loads in
 * parallel through the shared NetworkHttpClient. The list of bridges that loaded is both returned
 * and stored in Bridges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;
using LanriLio.Util;
using Newtonsoft.Json;

internal class BridgeDiscovery
{ 
    private readonly Logger _logger = Logger.GetInstance("Protocols.Hue.Client", "BridgeScan");
    private readonly NetworkHttpClient _httpClient;
    /// <summary>
    /// Null until a discovery gets an answer from the service; a failed lookup keeps the previous
    /// list.
    /// </summary>
    public IEnumerable<HueBridge> Bridges { get; private set; }

    public BridgeDiscovery(NetworkHttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Discover Hue bridges using the N-UPNP meta service
    /// </summary>
    /// <returns>List of Hue Bridges that answered with their config</returns>
    public async Task<IEnumerable<HueBridge>> DiscoverAsync()
    {
        var hueBridges = new List<HueBridge>();

        // Null here means the request or the JSON parse failed; the method then returns an empty
        // list without touching Bridges.
        var nUpnpBridges = await DiscoverNUpnpBridges();
        if (nUpnpBridges != null) {
            var tasks = new List<Task>();
            foreach (var nUpnpBridge in nUpnpBridges) {
                // Entries whose address doesn't parse are logged and skipped, so they never get a
                // config request.
                if (IPAddress.TryParse(nUpnpBridge.InternalIPAddress, out var ipAddress)) {
                    var hueBridge = new HueBridge(ipAddress);
                    // A zero timeout and no token mean each config fetch runs without a time
                    // limit. A bridge is added only when LoadConfigAsync reports true. The lock is
                    // needed because the tasks add to one list concurrently, so the list's order
                    // follows completion order.
                    tasks.Add(Task.Run(async () => {
                        if (await hueBridge.LoadConfigAsync(_httpClient, TimeSpan.Zero, CancellationToken.None))
                            lock(hueBridges) hueBridges.Add(hueBridge);
                    }));
                } else {
                    _logger.Debug("N-UPNP discovery returned a non-IP internal address: " +
                                  nUpnpBridge.InternalIPAddress);
                }
            }

            await Task.WhenAll(tasks);
            Bridges = hueBridges;
        }

        return hueBridges;
    }

    private async Task<NupnpBridge[]> DiscoverNUpnpBridges()
    {
        try
        {
            HttpRequest request = new HttpRequest
            {
                Url = NupnpEndpoints.Url,
                Method = "GET"
            };
            request.Headers.Add(ResourceStrings.Lookup(19939), ResourceStrings.Lookup(28140));

            var response = await _httpClient.SendRequestAsync(request);
            response.EnsureSuccess();
            
            // A body that isn't a JSON array of bridges throws here and is logged by the general
            // catch below, since it is not an HttpRequestException.
            return JsonConvert.DeserializeObject<NupnpBridge[]>(Encoding.UTF8.GetString(response.Body));
        }
        catch (HttpRequestException)
        {
            // This can quite safely be ignored, no/timeout response means nothing broken here necessarily
            return null;
        }
        catch (Exception e)
        {
            _logger.Warning($"BridgeFinder: Exception on DiscoverNUpnpBridges(): {e.Message}");
            return null;
        }
    }
}

internal static class NupnpEndpoints
{
    public static readonly Uri Url = new Uri("https://discovery.meethue.com/");
}
