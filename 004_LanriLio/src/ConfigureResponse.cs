using System;
using Newtonsoft.Json.Linq;

/// <summary>Represents the Configure Response.</summary>
internal sealed class ConfigureResponse : Response2
{
    private bool isFrozen;

    public bool IsFrozen
    {
        get { return (isFrozen); }
        set { isFrozen = value; }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "configureResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public ConfigureResponse(ConfigureCommand parent) : base(parent)
    {
    }

    /// <summary>
    /// Adds the frozen flag to the inner object the base serializer creates under the shared
    /// payload key.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        ((JObject)jObj[ResourceStrings.Lookup(6174)])[ResourceStrings.Lookup(6095)] = new JValue(IsFrozen);
        return (jObj);
    }
}
