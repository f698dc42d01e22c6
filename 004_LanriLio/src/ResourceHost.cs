using System;
using System.Net.Sockets;
using System.Threading.Tasks;

class ResourceHost : BridgeHost
{
    public ResourceHost() : base()
    {
    }

    /// <summary>
    /// Each call registers a fresh GUID path for Slot3, so routes never collide; the returned path
    /// excludes the "/talratix" prefix.
    /// </summary>
    public string AddRandomRoute(Func<HttpParser.EventArgs2<HttpMessage>, Task> events)
    {
        var rand = "/" + Guid.NewGuid().ToString();
        this.AddRoute(SlotIndex.Slot3, rand, async e =>
        {
            var socket = e.Sender as Socket;
            await events(e);
            // The 200 is sent only after the caller's handler finishes, and the socket is closed
            // afterwards.
            this.CloseWithStatus(ref socket, 200);
        });
        return rand;
    }

    /// <summary>
    /// Only the last path segment is used, so a URL built by BuildUri with the returned path maps
    /// back to the same route.
    /// </summary>
    public bool RemoveRouteByUri(Uri url)
    {
        var fileName = url.ToString();
        var file = fileName.Substring(fileName.LastIndexOf('/') + 1);
        return this.RemoveRoute(SlotIndex.Slot3, file);
    }
}
