/*
 * Serves one UI client over a WebSocket. When the socket opens, it reads the client UUID from the
 * query string and registers itself with the CacheHost; without a parseable UUID the socket is
 * closed. Incoming text frames become Messages and are routed to the UI channel only when the
 * manager reports a matching subscription. DispatchMessageAsync sends outgoing messages back over
 * the same socket, and both error and close unregister the connection. Attach must run before the
 * socket opens.
 */
using System;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;
using LanriLio;
using LanriLio.UiConnection;
using LanriLio.Util;

class WebSocketUiConnection : WebSocketBehavior, IUiConnection
{
    private static readonly LanriLio.Util.Logger Log = LanriLio.Util.Logger.GetInstance("CXKS", "UiConnection");

    private IUiTransport _uiTransport;
    private CacheHost _connectionManager;
    private ChannelRouter _channelRouter;
    /// <summary>
    /// This stays 0 until OnOpen parses a value from the query string.
    /// </summary>
    private long _uuid;

    public IUiTransport UiTransport { get => _uiTransport; set => _uiTransport = value; }

    public void Attach(CacheHost connectionManager, ChannelRouter channelRouter)
    {
        Log.Debug("virtual method SetConnectionManager was not overriden!");
        _connectionManager = connectionManager;
        _channelRouter = channelRouter;
    }

    protected override void OnOpen()
    {
        try
        {
            // A missing or non-numeric UUID parameter throws here, and the catch then closes the
            // socket.
            _uuid = Int64.Parse(Context.QueryString[MessageCommand.fields.UUID]);
            Log.Debug($"UiToCore connection ready (client UUID = {_uuid})");
        }
        catch
        {
            Log.Error("Ui Connection not established, missing v4 uuid");
            Context.WebSocket.Close();
            // Returning here skips registration, so a rejected client is never added to the
            // manager.
            return;
        }
        // Registration is started but not awaited, because WebSocketSharp's callbacks are
        // synchronous.
        TaskExtensions2.ObserveExceptions(_connectionManager.RegisterConnectionAsync(_uuid, this), true);
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        TaskExtensions2.ObserveExceptions(ReceiveHandlerAsync(new Message(e.Data)), true);
    }

    public async Task ReceiveHandlerAsync(Message msg)
    {
        if (_connectionManager.MatchesSubscription(msg))
        {
            await _channelRouter.RouteAsync(ChannelRouter.ChannelType.UI, msg);
        }
        else
        {
            // Unsubscribed messages are only logged and discarded; the sender gets no reply.
            Log.Warning("Dropping message without matching subscription: " + msg);
        }
    }

    public Task DispatchMessageAsync(Message msg)
    {
        Send(msg.ToString());
        // Send blocks until the frame is written, so an already completed task is returned.
        return Task.CompletedTask;
    }

    protected override void OnError(WebSocketSharp.ErrorEventArgs e)
    {
        Log.Warning($"ws@UUID={_uuid} :: error=\"{e}\"");
        // The connection is unregistered on errors as well as on close.
        TaskExtensions2.ObserveExceptions(_connectionManager.UnregisterConnectionAsync(this), true);
    }

    protected override void OnClose(CloseEventArgs e)
    {
        Log.Debug($"ws@uuid={_uuid} shutting down");
        TaskExtensions2.ObserveExceptions(_connectionManager.UnregisterConnectionAsync(this), true);
    }
}
