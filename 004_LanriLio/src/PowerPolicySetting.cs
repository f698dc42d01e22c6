using System;

using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Holds the power policy read from a JSON source.</summary>
internal sealed class PowerPolicySetting
{
    private PowerPolicy? policy;

    public PowerPolicy? Policy
    {
        get { return (policy); }
        private set { policy = value; }
    }

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="jsonSource">Represents the JSON source.</param>
    public PowerPolicySetting(JObject jsonSource)
    {
        // A missing policy field yields null, so callers can tell "not given" apart from any enum
        // value; names are matched ignoring case.
        if (jsonSource[ResourceStrings.Lookup(5928)] != (null))
            Policy = (PowerPolicy)Enum.Parse(typeof(PowerPolicy), (String)jsonSource[ResourceStrings.Lookup(5928)],
                ignoreCase:true);
        else
            Policy = null;
    }
}
