using System;
using LanriLio;

/// <summary>Represents the Hint-Reconnect-Edge command.</summary>
internal sealed class HintReconnectEdgeCommand : RequestBase
{
    /// <summary>
    /// Ties this command to HintReconnectEdgeResponse; the command carries only its base fields.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(HintReconnectEdgeResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "hintReconnectEdgeCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public HintReconnectEdgeCommand(Message message)
        : base(message)
    {
    }
}
