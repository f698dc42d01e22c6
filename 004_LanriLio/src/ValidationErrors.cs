using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Validation errors raised by RequestValidator and JsonPathValidator; each names the path of the
/// offending value and what was wrong with it.
/// </summary>
class PathValidationError : ValidationError
{
    public string[] Path { get; }

    /// <summary>
    /// The message is the path joined with dots, then ": " and the text, e.g. {"a","b"} with
    /// "missing" gives "a.b: missing". A null path gives an empty prefix, while Path keeps the
    /// null.
    /// </summary>
    public PathValidationError(string[] path, string what) : base(string.Join(".", path ?? new string[0]) + ": " + what)
    {
        Path = path;
    }
}

class MissingPathError : PathValidationError
{
    public MissingPathError(string[] path) : base(path, "missing") { }
}

class InvalidCharacterError : PathValidationError
{
    public InvalidCharacterError(string[] path, char value) : base(path, "must contain '" + value + "'") { }
}

class UnexpectedFieldsError : PathValidationError
{
    public UnexpectedFieldsError(string[] path, List<string> fields, JObject value) : base(path, "missing fields " + string.Join(",", fields)) { }
}

class InvalidValueTypeError : PathValidationError
{
    public InvalidValueTypeError(string[] path) : base(path, "no value") { }
}

class BelowMinimumError : PathValidationError
{
    /// <summary>
    /// Example: path {"age"}, minimum 0, value -1 gives "age: -1 &lt; 0".
    /// </summary>
    public BelowMinimumError(string[] path, double minimum, JToken value) : base(path, value + " < " + minimum) { }
}

class AboveMaximumError : PathValidationError
{
    public AboveMaximumError(string[] path, double maximum, JToken value) : base(path, value + " > " + maximum) { }
}

class MinimumLengthError : PathValidationError
{
    /// <summary>
    /// The length errors state only the limit, not the value.
    /// </summary>
    public MinimumLengthError(string[] path, long minimum, JToken value) : base(path, "shorter than " + minimum) { }
}

class MaximumLengthError : PathValidationError
{
    public MaximumLengthError(string[] path, long maximum, JToken value) : base(path, "longer than " + maximum) { }
}

class TooLongStringError : PathValidationError
{
    public TooLongStringError(string[] path, long maximum, JToken value) : base(path, "longer than " + maximum) { }
}

class ContainsValueError : PathValidationError
{
    /// <summary>
    /// Allowed values are joined with bare commas, as in "mode: x not in a,b".
    /// </summary>
    public ContainsValueError(string[] path, string[] allowed, JToken value) : base(path, value + " not in " + string.Join(",", allowed)) { }
}

class InvalidTypeError : PathValidationError
{
    public InvalidTypeError(string[] path, string schemaType, JToken value) : base(path, "not a " + schemaType) { }
}
