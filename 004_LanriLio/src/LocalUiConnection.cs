using System.Threading.Tasks;
using LanriLio;
using LanriLio.UiConnection;

/// <summary>
/// The app's own UI, reached through the service's UI transport (the Android Messenger). What the
/// UI sends goes to the router as coming from the UI; what the router sends to the UI goes out
/// through the transport.
/// </summary>
internal class LocalUiConnection : IUiConnection
{
    private readonly ServiceHost host;

    public IUiTransport UiTransport { get; set; }

    public LocalUiConnection(ServiceHost host)
    {
        this.host = host;
    }

    public Task ReceiveHandlerAsync(Message msg) => host.Router.RouteAsync(ChannelRouter.ChannelType.UI, msg);

    public Task DispatchMessageAsync(Message msg) => UiTransport.SendAsync(msg);
}
