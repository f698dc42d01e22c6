/*
 * Describes typed variables as schema-like JSON descriptors. Each concrete class fixes a "type"
 * string, and the generic bases add optional "enum", "minimum"/"maximum" or length limits that are
 * left out of the output while null. Opt-in serialization writes only members marked with
 * JsonProperty, so the RefreshAsync and Set delegates stay on the object and never reach the JSON.
 * ObjectPVar holds further descriptors by name, so a tree of them serializes recursively.
 */
using System;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols.Builtin;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LanriLio.Bridge.Protocols.Builtin
{
    [JsonObject(MemberSerialization.OptIn)]
    abstract class PVar
    {
        /// <summary>
        /// Each subclass returns a fixed tag, for example "int" for IntegerPVar, so a reader can
        /// tell the descriptor kinds apart.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public abstract string Type { get; }

        /// <summary>
        /// Written as the enum member's name rather than its number, and dropped from the output
        /// while null.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "access", NullValueHandling = NullValueHandling.Ignore)]
        public AccessMode? Access { get; set; }

        /// <summary>
        /// Both fields default to null until assigned, and invoking an unassigned one throws
        /// NullReferenceException.
        /// </summary>
        public Func<Task> RefreshAsync;
        public Func<Newtonsoft.Json.Linq.JToken, Task> Set;
    }
}

/// <summary>
/// Declared outside the namespace blocks, so it sits in the global namespace; it adds no limits,
/// only the "unsigned int" tag.
/// </summary>
class BasicPVar : PVar
{
    public override string Type => "unsigned int";

    public BasicPVar()
    {
    }
}

namespace LanriLio.Bridge.Protocols.Builtin
{
    /// <summary>
    /// A null Enum means no list of allowed values is written.
    /// </summary>
    abstract class EnumerablePVar<T> : PVar
    {
        [JsonProperty(PropertyName = "enum", NullValueHandling = NullValueHandling.Ignore)]
        public T[] Enum { get; set; }

        public EnumerablePVar()
        {

        }

        public EnumerablePVar(T[] @enum)
        {
            Enum = @enum;
        }
    }

    /// <summary>
    /// A bound is skipped only when it is null, so subclasses pick a nullable T such as int? or
    /// double? to make an unset bound vanish from the JSON.
    /// </summary>
    abstract class NumericPVar<T> : EnumerablePVar<T>
    {
        [JsonProperty(PropertyName = "maximum", NullValueHandling = NullValueHandling.Ignore)]
        public T Maximum { get; set; }

        [JsonProperty(PropertyName = "minimum", NullValueHandling = NullValueHandling.Ignore)]
        public T Minimum { get; set; }

        public NumericPVar()
        {

        }

        public NumericPVar(T[] @enum)
            : base(@enum)
        {

        }

        /// <summary>
        /// Passes a null value list, so new IntegerPVar(0, 100) serializes with "type" "int",
        /// "minimum" 0 and "maximum" 100 but no "enum".
        /// </summary>
        public NumericPVar(T minimum, T maximum)
            : this(null, minimum, maximum)
        {
        }

        public NumericPVar(T[] @enum, T minimum, T maximum)
            : base(@enum)
        {
            Maximum = maximum;
            Minimum = minimum;
        }
    }
}

class IntegerPVar : NumericPVar<int?>
{
    public override string Type => "int";


    public IntegerPVar()
    {
    }

    public IntegerPVar(int?[] @enum)
        : base(@enum)
    {
    }

    public IntegerPVar(int? minimum, int? maximum)
        : base(minimum, maximum)
    {
    }

    public IntegerPVar(int?[] @enum, int? minimum, int? maximum)
        : base(@enum, minimum, maximum)
    {
    }
}

class DoublePVar : NumericPVar<double?>
{
    public override string Type => "double";

    public DoublePVar()
    {
    }

    public DoublePVar(double?[] @enum)
        : base(@enum)
    {
    }

    public DoublePVar(double? minimum, double? maximum)
        : base(minimum, maximum)
    {
    }

    public DoublePVar(double?[] @enum, double? minimum, double? maximum)
        : base(@enum, minimum, maximum)
    {
    }
}

namespace LanriLio.Bridge.Protocols.Builtin
{
    /// <summary>
    /// Enum lists the allowed strings, and the length limits are separate optional properties; each
    /// is omitted while null.
    /// </summary>
    class StringPVar : EnumerablePVar<string>
    {
        [JsonProperty(PropertyName = "maxLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "minLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinLength { get; set; }

        public override string Type => "string";

        public StringPVar()
        {
        }

        public StringPVar(string[] @enum)
            : this(@enum, null, null)
        {
        }

        public StringPVar(int? minLength, int? maxLength)
            : this(null, minLength, maxLength)
        {
        }

        public StringPVar(string[] @enum, int? minLength, int? maxLength)
            : base(@enum)
        {
            MaxLength = maxLength;
            MinLength = minLength;
        }
    }

    /// <summary>
    /// Has the same length limits as StringPVar but no value list, because it derives directly from
    /// PVar.
    /// </summary>
    class ByteArrayPVar : PVar
    {
        [JsonProperty(PropertyName = "maxLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "minLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinLength { get; set; }

        public override string Type => "base64Binary";

        public ByteArrayPVar()
        {
        }

        public ByteArrayPVar(int? minLength, int? maxLength)
        {
            MaxLength = maxLength;
            MinLength = minLength;
        }
    }

    /// <summary>
    /// The serializer writes each entry by its runtime type, so a nested IntegerPVar or StringPVar
    /// keeps its own tag and bounds.
    /// </summary>
    class ObjectPVar : PVar
    {
        [JsonProperty(PropertyName = "elements", NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.Dictionary<string, PVar> Elements;

        public override string Type => "object";
    }
}
