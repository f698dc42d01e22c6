using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Represents the notification emitted when the mode changes.
/// </summary>
internal class ModeChangedEvent : Outgoing
{
    /// <summary>
    /// Holds the new mode.
    /// </summary>
    private ModeProfileId mode;

    /// <summary>
    /// Holds the mode
    /// </summary>
    public ModeProfileId Mode
    {
        get { return (mode); }
        private set { mode = value; }
    }

    /// <summary>
    /// Holds the name of this message.
    /// </summary>
    public const String EventName = "modeChangedEvent";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="sourceProcess">Represents the source process.</param>
    /// <param name="mode">Represents the new mode.</param>
    public ModeChangedEvent(String sourceProcess, ModeProfileId mode) : base(sourceProcess, ResourceStrings.Lookup(6138)) {
        // The mode is fixed at construction because the setter is private.
        Mode = mode;
    }

    /// <summary>
    /// Writes the mode into the base payload object under the same key SetMinModeCommand reads it
    /// from.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        (jObj[ResourceStrings.Lookup(6174)] as JObject)[ResourceStrings.Lookup(5101)] = JToken.FromObject(Mode);
        return (jObj);
    }
}
