/*
 * Reads eleven login fields from a JSON object once, in the constructor, and exposes them
 * read-only. Each key name comes from ResourceStrings.Lookup.
 */
using System;
using Newtonsoft.Json.Linq;

/// <summary>Represents the login details carried by the login command.</summary>
internal class LoginDetails
{
    public UInt64 Birthday { get; private set; }

    public Int16 ProtocolVersion { get; private set; }

    public string AccessToken { get; private set; }

    public string Username { get; private set; }

    public string Password { get; private set; }

    public string Realm { get; private set; }

    public string ClientId { get; private set; }

    public string ClientSecret { get; private set; }

    public string DeviceSerial { get; private set; }

    public Uri Url { get; private set; }

    public string Locale { get; private set; }

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="jsonSource">Represents the JSON source.</param>
    public LoginDetails(JObject jsonSource)
    {
        // The numeric casts throw if the key is missing or not a number, and Int16 rejects values
        // outside -32768 to 32767; a null jsonSource fails on this first read.
        Birthday              = (UInt64)jsonSource[ResourceStrings.Lookup(6018)];
        ProtocolVersion       = (Int16)jsonSource[ResourceStrings.Lookup(6027)];
        // String casts yield null for a missing key or JSON null rather than throwing.
        AccessToken           = (String)jsonSource[ResourceStrings.Lookup(5360)];
        Username              = (String)jsonSource[ResourceStrings.Lookup(6064)];
        Password              = (String)jsonSource[ResourceStrings.Lookup(6078)];
        Realm                 = (String)jsonSource[ResourceStrings.Lookup(8139)];
        ClientId              = (String)jsonSource[ResourceStrings.Lookup(8179)];
        ClientSecret          = (String)jsonSource[ResourceStrings.Lookup(8143)];
        DeviceSerial          = (String)jsonSource[ResourceStrings.Lookup(8183)];
        // new Uri needs an absolute URI string: a null or relative value throws here, and
        // construction fails before Locale is set.
        Url                   = new Uri((String)jsonSource[ResourceStrings.Lookup(6060)]);
        Locale                = (String)jsonSource[ResourceStrings.Lookup(6037)];
    }
}
