using System;
using LanriLio;

/// <summary>
/// Wraps a received message of a type no handler takes, so that it is still answered (by a
/// ProbeResponse). Reason says why it was wrapped.
/// </summary>
internal class ProbeRequest : Request2
{
    public string Reason { get; }

    protected override Type ResponseType => typeof(ProbeResponse);

    public ProbeRequest(Message message, string reason) : base(message)
    {
        Reason = reason;
    }
}
