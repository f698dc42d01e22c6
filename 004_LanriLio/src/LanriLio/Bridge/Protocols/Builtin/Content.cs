/*
 * Describes commands, their parameters and results, and devices as JSON schemas written with
 * Newtonsoft.Json. A Command pairs an async JObject-to-JToken handler with a map of parameter
 * descriptors and one result descriptor. The Param and Result hierarchies add constraints by
 * inheritance: allowed values, then numeric bounds or length limits. Each concrete type supplies
 * its "type" tag through ResourceStrings.Lookup, and any constraint left null is dropped from the
 * output. DeviceDesc groups manufacturer, model, category and a hwPanel map of Service entries
 * under a fixed format number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols.Builtin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace LanriLio.Bridge.Protocols.Builtin
{
    /// <summary>
    /// With opt-in serialization only members marked JsonProperty are written, so the handler stays
    /// in process while "params" and "result" describe it.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    internal class Command
    {
        /// <summary>
        /// Takes the request arguments as a JObject and produces the reply as a JToken; it has no
        /// JsonProperty, so it never appears in JSON.
        /// </summary>
        public Func<JObject, Task<JToken>> ExecAsync;
        /// <summary>
        /// Values are parameter descriptors such as StringParam, typed as object; Newtonsoft writes
        /// each one by its runtime type.
        /// </summary>
        [JsonProperty(PropertyName = "params", NullValueHandling = NullValueHandling.Ignore)] public Dictionary<string, object> Parameters;
        [JsonProperty(PropertyName = "result", NullValueHandling = NullValueHandling.Ignore)] public Result Result;
    }

    /// <summary>
    /// T is the parameter's value type and is reused by subclasses for Enum, Minimum and Maximum;
    /// IntegerParam uses int?, so an unset Suggest is null and is omitted.
    /// </summary>
    internal abstract class Param<T>
    {
        /// <summary>
        /// Type has no Ignore setting, so every serialized descriptor carries its tag.
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public abstract string Type { get; }

        [JsonProperty(PropertyName = "optional", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Optional { get; set; }

        [JsonProperty(PropertyName = "suggest", NullValueHandling = NullValueHandling.Ignore)]
        public T Suggest { get; set; }
    }

    internal abstract class EnumerableParam<T> : Param<T>
    {
        [JsonProperty(PropertyName = "enum", NullValueHandling = NullValueHandling.Ignore)]
        public T[] Enum { get; set; }
    }

    /// <summary>
    /// The bounds are nullable for the integer and number subclasses, so an open range omits
    /// "minimum" or "maximum".
    /// </summary>
    internal abstract class NumericParam<T> : EnumerableParam<T>
    {
        [JsonProperty(PropertyName = "maximum", NullValueHandling = NullValueHandling.Ignore)]
        public T Maximum { get; set; }

        [JsonProperty(PropertyName = "minimum", NullValueHandling = NullValueHandling.Ignore)]
        public T Minimum { get; set; }
    }

    internal class StringParam : EnumerableParam<string>
    {
        [JsonProperty(PropertyName = "maxLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "minLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinLength { get; set; }

        /// <summary>
        /// Uses the same lookup key as StringResult, so a string parameter and a string result
        /// share one tag.
        /// </summary>
        public override string Type => ResourceStrings.Lookup(24988);
    }

    /// <summary>
    /// Base of every result descriptor; ObjectResult nests these, so a schema can be a tree.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    internal abstract class Result
    {
        [JsonProperty(PropertyName = "type")]
        public abstract string Type { get; }
    }

    internal abstract class EnumerableResult<T> : Result
    {
        [JsonProperty(PropertyName = "enum", NullValueHandling = NullValueHandling.Ignore)]
        public T[] Enum { get; set; }

        public EnumerableResult()
        {
        }

        public EnumerableResult(T[] @enum)
        {
            Enum = @enum;
        }
    }

    internal abstract class NumericResult<T> : EnumerableResult<T>
    {
        [JsonProperty(PropertyName = "maximum", NullValueHandling = NullValueHandling.Ignore)]
        public T Maximum { get; set; }

        [JsonProperty(PropertyName = "minimum", NullValueHandling = NullValueHandling.Ignore)]
        public T Minimum { get; set; }

        public NumericResult()
        {
        }

        public NumericResult(T[] @enum) : base(@enum)
        {
        }

        /// <summary>
        /// Passes a null enum, so "enum" is omitted; new IntegerResult(0, 100) writes type, maximum
        /// 100 and minimum 0.
        /// </summary>
        public NumericResult(T minimum, T maximum) : this(null, minimum, maximum)
        {
        }

        /// <summary>
        /// Minimum and maximum are stored as given, with no check that minimum is at most maximum.
        /// </summary>
        public NumericResult(T[] @enum, T minimum, T maximum) : base(@enum)
        {
            Maximum = maximum;
            Minimum = minimum;
        }
    }

    internal class StringResult : EnumerableResult<string>
    {
        [JsonProperty(PropertyName = "maxLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "minLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinLength { get; set; }

        public override string Type => ResourceStrings.Lookup(24988);

        public StringResult()
        {
        }

        /// <summary>
        /// Leaves both lengths null, so only "type" and "enum" are written.
        /// </summary>
        public StringResult(string[] @enum) : this(@enum, null, null)
        {
        }

        /// <summary>
        /// Passes a null enum; new StringResult(1, 32) writes maxLength 32 and minLength 1 but no
        /// "enum".
        /// </summary>
        public StringResult(int? minLength, int? maxLength) : this(null, minLength, maxLength)
        {
        }

        public StringResult(string[] @enum, int? minLength, int? maxLength) : base(@enum)
        {
            MaxLength = maxLength;
            MinLength = minLength;
        }
    }

    internal class ByteArrayResult : Result
    {
        [JsonProperty(PropertyName = "maxLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MaxLength { get; set; }

        [JsonProperty(PropertyName = "minLength", NullValueHandling = NullValueHandling.Ignore)]
        public int? MinLength { get; set; }

        /// <summary>
        /// The tag comes from a different lookup key than StringResult, so byte data and text are
        /// told apart by tag only.
        /// </summary>
        public override string Type => ResourceStrings.Lookup(24967);

        public ByteArrayResult()
        {
        }

        public ByteArrayResult(int? minLength, int? maxLength)
        {
            MaxLength = maxLength;
            MinLength = minLength;
        }
    }

    internal class ObjectResult : Result
    {
        /// <summary>
        /// Keys name the members of the returned object, and each value describes one member,
        /// possibly another ObjectResult.
        /// </summary>
        [JsonProperty(PropertyName = "elements", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Result> Elements;

        public override string Type => ResourceStrings.Lookup(20113);
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    internal class DeviceDesc
    {
        [JsonProperty(PropertyName = "manufacturer")]
        public string Manufacturer { get; set; }
        [JsonProperty(PropertyName = "model")]
        public string Model { get; set; }
        [JsonProperty(PropertyName = "category")]
        public DeviceCategory Category { get; set; }
        /// <summary>
        /// Omitted when null, so a device without panel entries has no "hwPanel" key.
        /// </summary>
        [JsonProperty(PropertyName = "hwPanel", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, Service> HwPanel { get; set; }
        /// <summary>
        /// Get-only with an initializer, so every instance is written with format 2.
        /// </summary>
        [JsonProperty(PropertyName = "format")]
        public int Format { get; } = 2;
    }
}

internal class BooleanParam : Param<bool?>
{
    /// <summary>
    /// Shares its lookup key with BooleanResult, and bool? lets Suggest be left out.
    /// </summary>
    public override string Type => ResourceStrings.Lookup(18284);
}

internal class IntegerParam : NumericParam<int?>
{
    /// <summary>
    /// Same key as IntegerResult; NumberParam and NumberResult likewise share theirs.
    /// </summary>
    public override string Type => ResourceStrings.Lookup(18301);
}

internal class NumberParam : NumericParam<double?>
{
    public override string Type => ResourceStrings.Lookup(18277);
}

internal class BooleanResult : Result
{
    public override string Type => ResourceStrings.Lookup(18284);
}

internal class IntegerResult : NumericResult<int?>
{
    public override string Type => ResourceStrings.Lookup(18301);

    public IntegerResult()
    {
    }

    public IntegerResult(int?[] @enum) : base(@enum)
    {
    }

    /// <summary>
    /// Goes through NumericResult(minimum, maximum), which forwards a null enum.
    /// </summary>
    public IntegerResult(int? minimum, int? maximum) : base(minimum, maximum)
    {
    }

    public IntegerResult(int?[] @enum, int? minimum, int? maximum) : base(@enum, minimum, maximum)
    {
    }
}

internal class NumberResult : NumericResult<double?>
{
    public override string Type => ResourceStrings.Lookup(18277);

    public NumberResult()
    {
    }

    public NumberResult(double?[] @enum) : base(@enum)
    {
    }

    /// <summary>
    /// Bounds are double?, so new NumberResult(0.5, null) writes only "minimum" beside "type".
    /// </summary>
    public NumberResult(double? minimum, double? maximum) : base(minimum, maximum)
    {
    }

    public NumberResult(double?[] @enum, double? minimum, double? maximum) : base(@enum, minimum, maximum)
    {
    }
}
