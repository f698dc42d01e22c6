using System;
using LanriLio;

/// <summary>Represents the Get-Info command.</summary>
internal sealed class GetInfoCommand : RequestBase
{
    /// <summary>
    /// Ties this command to GetInfoResponse; the command carries no data of its own.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(GetInfoResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "getInfoCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public GetInfoCommand(Message message)
        : base(message)
    {
    }
}
