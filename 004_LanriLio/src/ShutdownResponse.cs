using System;
using LanriLio;

/// <summary>Represents the Shutdown response.</summary>
internal sealed class ShutdownResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "shutdownResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="message">Represents the source message.</param>
    public ShutdownResponse(Message message) : base(message)
    {
    }
}
