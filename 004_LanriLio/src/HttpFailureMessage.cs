using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;

/// <summary>
/// A reply to a LAN device's multicast search, sent on from the device: the reply's status, its
/// headers and the address it came from.
/// </summary>
sealed class HttpFailureMessage : PanelProtocolUpdateEvent
{
    public HttpFailureMessage(string src, HttpStatusCode status, Dictionary<string, string> headers, IPEndPoint endpoint)
        : base(src, "searchReply", new JObject
        {
            ["status"] = (int)status,
            ["headers"] = JObject.FromObject(headers ?? new Dictionary<string, string>()),
            [ResourceStrings.Lookup(21660)] = endpoint?.ToString()
        })
    { }
}
