using System;

/// <summary>Represents the Login response.</summary>
internal sealed class LoginResponse : Response2
{
    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "loginResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public LoginResponse(LoginCommand parent) : base(parent)
    {
    }
}
