using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Represents the UI Connection Status Change command.</summary>
internal class UiConnectionStatusChangeCommand : RequestBase
{
    /// <summary>Holds the connected status.</summary>
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Ties this command to UiConnectionStatusChangeResponse.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(UiConnectionStatusChangeResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "uiConnectionStatusChangeCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public UiConnectionStatusChangeCommand(Message message) : base(message)
    {
        // The bool cast throws when the field is missing or null, so every such command must carry
        // the flag.
        IsConnected = (bool)message.Data[ResourceStrings.Lookup(7607)];
    }

    /// <summary>
    /// Echoes the flag back under the same key it was read from, keeping the outgoing form
    /// symmetric with the incoming one.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        (jObj[ResourceStrings.Lookup(6174)] as JObject)[ResourceStrings.Lookup(7607)] = new JValue(IsConnected);
        return (jObj);
    }
}
