using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// An HTTP request that reached one of a LAN device's subscription routes (see
/// DeviceClient.SubscribeHost), sent on from the device: the route's URI, under the key the
/// unsubscribe command reads it from, and the request's headers.
/// </summary>
sealed class PacketMessage : PanelProtocolUpdateEvent
{
    public PacketMessage(string src, HttpMessage request)
        : base(src, "packet", new JObject
        {
            [ResourceStrings.Lookup(21930)] = request.Uri?.ToString(),
            ["headers"] = JObject.FromObject(request.Headers ?? new Dictionary<string, string>())
        })
    { }
}
