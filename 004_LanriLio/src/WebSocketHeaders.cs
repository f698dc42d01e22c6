/// <summary>The headers the WebSocket handshake sets itself, so callers' headers of the same names are left out.</summary>
internal static class WebSocketHeaders
{
    public static readonly string[] RequiredHeaders =
    {
        "Host", "Upgrade", "Connection", "Sec-WebSocket-Key", "Sec-WebSocket-Version", "Sec-WebSocket-Extensions",
    };
}
