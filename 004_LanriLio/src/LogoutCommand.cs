using System;
using LanriLio;

/// <summary>Represents the Logout command.</summary>
internal sealed class LogoutCommand : RequestBase
{
    /// <summary>
    /// Ties this command to LogoutResponse; no payload is read.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(LogoutResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "logoutCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public LogoutCommand(Message message)
        : base(message)
    {
    }
}
