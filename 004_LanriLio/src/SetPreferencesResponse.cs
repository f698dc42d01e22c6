using System;

/// <summary>Represents the Set Preferences response.</summary>
internal sealed class SetPreferencesResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "setPreferencesResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public SetPreferencesResponse(SetPreferencesCommand parent) : base(parent)
    {
    }
}
