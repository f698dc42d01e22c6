using System;

/// <summary>Represents the UI Connection Status Change response.</summary>
internal sealed class UiConnectionStatusChangeResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "uiConnectionStatusChangeResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public UiConnectionStatusChangeResponse(UiConnectionStatusChangeCommand parent)
        : base(parent)
    {
    }
}
