using System;

/// <summary>One frame received on a WebSocket connection.</summary>
internal class FrameEventArgs : EventArgs
{
    public PayloadKind Kind { get; }
    public byte[] Payload { get; }

    public FrameEventArgs(PayloadKind kind, byte[] payload)
    {
        Kind = kind;
        Payload = payload;
    }
}
