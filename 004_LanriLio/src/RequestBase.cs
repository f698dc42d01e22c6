using LanriLio;

/// <summary>Base of the commands that are only ever built from a received message.</summary>
internal abstract class RequestBase : Request2
{
    protected RequestBase(Message message) : base(message) { }
}
