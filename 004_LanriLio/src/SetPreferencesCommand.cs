using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Represents the Set Preferences command.</summary>
internal sealed class SetPreferencesCommand : RequestBase
{
    /// <summary>
    /// Set once from the command payload; no copy is made.
    /// </summary>
    private JObject preferences;

    /// <summary>Holds the preferences JSON.</summary>
    public JObject Preferences
    {
        get { return (preferences); }
        private set { preferences = value; }
    }

    /// <summary>
    /// Ties this command to SetPreferencesResponse.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(SetPreferencesResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "setPreferencesCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public SetPreferencesCommand(Message message) : base(message)
    {
        // Unlike ConfigureCommand, a missing preferences field leaves this null rather than an
        // empty object.
        Preferences = (JObject)message.Data[ResourceStrings.Lookup(6107)];
    }
}
