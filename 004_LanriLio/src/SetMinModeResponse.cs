using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Represents the Set-Min-Mode response.</summary>
internal sealed class SetMinModeResponse : Response2
{
    /// <summary>Holds the reported mode.</summary>
    public ModeProfileId Mode { get; set; }

    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "setMinModeResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public SetMinModeResponse(SetMinModeCommand parent) : base(parent)
    {
    }

    /// <summary>
    /// Reports the mode using the same payload key as the command and the mode-changed event.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        (jObj[ResourceStrings.Lookup(6174)] as JObject)[ResourceStrings.Lookup(5101)] = JToken.FromObject(Mode);
        return (jObj);
    }
}
