using System;

/// <summary>Represents the Logout response.</summary>
internal sealed class LogoutResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "logoutResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public LogoutResponse(LogoutCommand parent) : base(parent)
    {
    }
}
