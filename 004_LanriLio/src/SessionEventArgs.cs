using System;

/// <summary>How a WebSocket session ended: the close code, the reason, and whether the peer closed it.</summary>
internal class SessionEventArgs : EventArgs
{
    public WebSocketCloseCode Code { get; }
    public string Reason { get; }
    public bool ClosedByPeer { get; }

    public SessionEventArgs(WebSocketCloseCode code, string reason, bool closedByPeer)
    {
        Code = code;
        Reason = reason;
        ClosedByPeer = closedByPeer;
    }
}
