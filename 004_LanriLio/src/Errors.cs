/*
 * Defines the typed error payloads and the exceptions that carry them: each LanriLioError subclass
 * overrides Name with a string fetched from ResourceStrings by a numeric key when the object is
 * built, and several set Level to critical while the rest leave it null. LanriLioException wraps
 * one payload so it can be thrown and later read back through Error.
 */
using System;
using LanriLio;

class ConfigurationError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// Field initializers run before the base constructor, so the looked-up name is already set
    /// when base code runs, and the base default of error is never returned for this type.
    /// </summary>
    readonly string _name = ResourceStrings.Lookup(7658);

    public ConfigurationError(string message, bool safe = false) : base(message, safe) { }
}

class NetworkError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7454);

    /// <summary>
    /// Level stays null here, so it is left out when the error is serialized.
    /// </summary>
    public NetworkError(string message, bool safe = false) : base(message, safe) { }
}

class AuthenticationError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7473);

    public AuthenticationError(string message, bool safe = false) : base(message, safe) { }
}

class ValidationError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7469);

    public ValidationError(string message, bool safe = false) : base(message, safe)
    {
        // The base constructor leaves Level null, so this assignment is its only value for this
        // type.
        Level = "critical";
    }
}

class TimeoutError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7503);

    public TimeoutError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class ProtocolError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7544);

    public ProtocolError(string message, bool safe = false) : base(message, safe) { }
}

class SessionError : ProtocolError
{
    public override string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// ProtocolError's own private _name initializer also runs for this object, but Name resolves
    /// to this field through the override.
    /// </summary>
    readonly string _name = ResourceStrings.Lookup(7531);

    public SessionError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class CertificateError : ProtocolError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7810);

    public CertificateError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class TokenError : ProtocolError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7859);

    public TokenError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class RegistrationError : ProtocolError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7855);

    public RegistrationError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class DeviceError : ProtocolError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7880);

    public DeviceError(string message, bool safe = false) : base(message, safe) { }
}

class CompositeError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    /// <summary>
    /// A literal, unlike the ResourceStrings lookups used by the other types.
    /// </summary>
    readonly string _name = "updateUnauthorized";

    /// <summary>
    /// Worked example: templateId t1, bridgeId b2 and deviceId null give the fixed prefix, then
    /// T:t1 B:b2, then the looked-up string, with no D: part; a non-null deviceId d3 appends D:d3.
    /// </summary>
    public CompositeError(string templateId, string bridgeId, string deviceId, bool safe = false)
        : base($"Attempted to update device unauthorized: T:{templateId} B:{bridgeId}{ResourceStrings.Lookup(7743)}{(deviceId != null ? " D:" + deviceId : "")}", safe)
    {
        Level = "critical";
    }
}

class StorageError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7723);

    public StorageError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class UpdateError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7775);

    public UpdateError(string message, bool safe = false) : base(message, safe)
    {
        Level = "critical";
    }
}

class RetryableError : LanriLioError
{
    public override string Name
    {
        get { return _name; }
    }

    readonly string _name = ResourceStrings.Lookup(7797);

    public RetryableError(string message, bool safe = false) : base(message, safe) { }
}

class LanriLioException : Exception
{
    public LanriLioError Error { get; private set; }

    public LanriLioException(LanriLioError error) : this(error, null) { }

    /// <summary>
    /// The exception message is copied from error.Message at construction, so later edits to the
    /// payload do not change it; a null error throws NullReferenceException before the base
    /// constructor runs.
    /// </summary>
    public LanriLioException(LanriLioError error, Exception innerException)
        : base(error.Message, innerException)
    {
        Error = error;
    }
}

class SimpleException : Exception
{
    public SimpleException(string message) : base(message) { }
}
