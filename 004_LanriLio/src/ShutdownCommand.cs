using System;
using LanriLio;

/// <summary>Represents the Shutdown command.</summary>
internal sealed class ShutdownCommand : RequestBase
{
    /// <summary>
    /// Left at the enum default when the message has no shutdown-mode field.
    /// </summary>
    public ShutdownType ShutdownMode;

    protected override Type ResponseType {
        get { return (typeof(ShutdownResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "shutdownCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public ShutdownCommand(Message message)
        : base(message)
    {
        // Only a present field is parsed, ignoring case; an unknown name still throws.
        if (message.Data[ResourceStrings.Lookup(5918)] != (null))
            ShutdownMode = (ShutdownType)Enum.Parse(typeof(ShutdownType), (String)message.Data[ResourceStrings.Lookup(5918)], ignoreCase:true);
    }
}
