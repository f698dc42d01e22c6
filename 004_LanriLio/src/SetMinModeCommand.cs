using System;
using LanriLio;

/// <summary>Represents the Set-Min-Mode command.</summary>
internal sealed class SetMinModeCommand : RequestBase
{
    /// <summary>Holds the reported mode.</summary>
    public ModeProfileId Mode { get; private set; }

    /// <summary>Holds the voter on whose behalf this command applies.</summary>
    public ServiceHost.ModeVoter Voter;

    /// <summary>
    /// Ties this command to SetMinModeResponse.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(SetMinModeResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "setMinModeCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    /// <param name="voter">Represents the mode voter.</param>
    public SetMinModeCommand(Message message, ServiceHost.ModeVoter voter) : base(message)
    {
        // Parsing ignores case; a missing field or unknown name makes Enum.Parse throw, and a
        // numeric string parses even if it matches no declared member.
        Mode = (ModeProfileId)Enum.Parse(typeof(ModeProfileId), (String)message.Data[ResourceStrings.Lookup(5101)], ignoreCase: true);
        // Stored so the handler can apply the minimum on behalf of this voter.
        Voter = voter;
    }
}
