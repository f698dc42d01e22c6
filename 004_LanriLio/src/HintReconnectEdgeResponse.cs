using System;

/// <summary>Represents the Hint-Reconnect-Edge response.</summary>
internal sealed class HintReconnectEdgeResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "hintReconnectEdgeResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public HintReconnectEdgeResponse(HintReconnectEdgeCommand parent) : base(parent)
    {
    }
}
