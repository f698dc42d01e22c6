/*
 * Bridges one UI connection. Inbound messages pass the cache host's subscription check and go on
 * to the router's UI channel. Outbound messages are sent over the assigned UiTransport.
 */
using LanriLio;
using LanriLio.UiConnection;
using LanriLio.Util;
using System.Threading.Tasks;

class UiConnectionHandler : IUiConnection
{
    private readonly static  Logger Log = Logger.GetInstance(@"UiTransportConnection", "Network");

    private IUiTransport uiTransport;
    public  IUiTransport UiTransport
    {
        get
        {
            return uiTransport;
        }

        set
        {
            uiTransport = value;
        }
    }

    private readonly ChannelRouter router;
    private readonly CacheHost cacheHost;

    public UiConnectionHandler(CacheHost host, ChannelRouter channelRouter)
    {
        cacheHost = host;
        router = channelRouter;
    }

    // Network to App

    public async Task ReceiveHandlerAsync(Message msg)
    {
        // Messages that fail the check are logged and dropped, not routed.
        if (cacheHost.MatchesSubscription(msg))
        {
            await router.RouteAsync(ChannelRouter.ChannelType.UI, msg);
        }
        else
        {
            Log.Warning(@"Received message but expected handshake:" + msg);
        }
    }

    // App to network

    public async Task DispatchMessageAsync(Message msg)
    {
        // UiTransport has no default, so it must be set before anything is dispatched.
        await UiTransport.SendAsync(msg);
    }
}
