using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>Represents the Login command.</summary>
internal sealed class LoginCommand : RequestBase
{
    /// <summary>
    /// Parsed once in the constructor and exposed read-only.
    /// </summary>
    private LoginDetails credentials;

    /// <summary>Holds the user credentials.</summary>
    public LoginDetails Credentials
    {
        get { return (credentials); }
        private set { credentials = value; }
    }

    /// <summary>
    /// Ties this command to LoginResponse.
    /// </summary>
    protected override Type ResponseType {
        get { return (typeof(LoginResponse)); }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String CommandName = "loginCommand";

    /// <summary>This is the constructor for all command messages.</summary>
    /// <param name="message">Represents the command message.</param>
    public LoginCommand(Message message) : base(message)
    {
        // The as-cast yields null for a missing or non-object field, and LoginDetails then fails
        // when it indexes that null source.
        Credentials = new LoginDetails(message.Data[ResourceStrings.Lookup(6124)] as JObject);
    }
}
