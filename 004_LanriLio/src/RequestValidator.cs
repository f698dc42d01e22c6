/*
 * Checks a JSON value against a small schema object whose "#schema" key selects the expected type.
 * ValidateProperty does the type check, then passes typed values to the bound, length and enum
 * helpers, which read optional keys from the same schema object. Every failure is thrown as a
 * LanriLioException wrapping an error with the argument path, the limit or type, and the offending
 * value. Success returns nothing.
 */
using System;
using Newtonsoft.Json.Linq;

internal static class RequestValidator
{
	public const int MaxStringLength = 0x10000;
	/// <summary>
	/// Bounds are inclusive and apply only when stored as JSON integers, so a float bound such as
	/// 2.5 is ignored here. With minimum 1, value 0 throws and value 1 passes.
	/// </summary>
	public static void ValidateInteger(JObject argData, string[] argPath, long value)
	{
		if (
			argData["minimum"] is JToken &&
			argData["minimum"].Type == JTokenType.Integer &&
			value < (long)argData["minimum"]
		) throw new LanriLioException(new BelowMinimumError(argPath, (long)argData["minimum"], (JToken)value));
		if (
			argData["maximum"] is JToken &&
			argData["maximum"].Type == JTokenType.Integer &&
			value > (long)argData["maximum"]
		) throw new LanriLioException(new AboveMaximumError(argPath, (long)argData["maximum"], (JToken)value));
	}
	/// <summary>
	/// Integer and float bounds are both compared as doubles and are inclusive; with maximum 10,
	/// value 10.0 passes and 10.5 throws.
	/// </summary>
	public static void ValidateNumber(JObject argData, string[] argPath, double value)
	{
		if (
			argData["minimum"] is JToken &&
			(argData["minimum"].Type == JTokenType.Float || argData["minimum"].Type == JTokenType.Integer) &&
			value < (double)(double)argData["minimum"]
		) throw new LanriLioException(new BelowMinimumError(argPath, (double)(double)argData["minimum"], (JToken)value));
		if (
			argData["maximum"] is JToken &&
			(argData["maximum"].Type == JTokenType.Float || argData["maximum"].Type == JTokenType.Integer) &&
			value > (double)(double)argData["maximum"]
		) throw new LanriLioException(new AboveMaximumError(argPath, (double)(double)argData["maximum"], (JToken)value));
	}
	public static void ValidateString(JObject argData, string[] argPath, string value) => ValidateLength(argData, argPath, (JToken)value, value.Length);
	public static void ValidateBytes(JObject argData, string[] argPath, byte[] value) => ValidateLength(argData, argPath, (JToken)value, value.Length);
	/// <summary>
	/// The exclusive keys are compared with strict &lt; and &gt;, so a length equal to the bound
	/// passes: with exclusiveMaximum 5, length 5 passes and length 6 throws. Bounds stored as
	/// floats are ignored.
	/// </summary>
	private static void ValidateLength(JObject argData, string[] argPath, JToken value, int restrictedValueLength)
	{
		if (
			argData["exclusiveMinimum"] is JToken &&
			argData["exclusiveMinimum"].Type == JTokenType.Integer &&
			restrictedValueLength < (long)argData["exclusiveMinimum"]
		) throw new LanriLioException(new MinimumLengthError(argPath, (long)argData["exclusiveMinimum"], value));
		if (
			argData["exclusiveMaximum"] is JToken &&
			argData["exclusiveMaximum"].Type == JTokenType.Integer &&
			restrictedValueLength > (long)argData["exclusiveMaximum"]
		) throw new LanriLioException(new MaximumLengthError(argPath, (long)argData["exclusiveMaximum"], value));
	}
	/// <summary>
	/// The check applies only when enum is an array, and the thrown error lists the enum entries
	/// converted to strings.
	/// </summary>
	public static void ValidateArrayContains(JObject argData, string[] argPath, JToken arrayElement)
	{
		if (argData["enum"] is JToken enums && enums.Type == JTokenType.Array && !JsonHelpers.ContainsValue((JArray)argData["enum"], arrayElement))
			throw new LanriLioException(new ContainsValueError(argPath, argData["enum"].ToObject<string[]>(), arrayElement));
	}
	/// <summary>
	/// A null argData or a missing "#schema" key throws an InvalidTypeError with a null type, and
	/// any type name not matched below also throws.
	/// </summary>
	public static void ValidateProperty(JObject argData, string[] argPath, JToken jValue)
	{
		string schemaType = (string)(argData != null ? argData["#schema"] : null);
		if (schemaType == null)
			throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));

		if (schemaType == ResourceStrings.Lookup(18284)) {
			if (jValue == null || jValue.Type != JTokenType.Boolean)
				throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
		} else if (schemaType == "integer") {
			if (jValue == null || jValue.Type != JTokenType.Integer)
				throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
			ValidateInteger(argData, argPath, (long)jValue);
			ValidateArrayContains(argData, argPath, (JToken)(long)jValue);
		} else if (schemaType == "number") {
			// Integers pass straight through, while floats must be finite, so NaN or either
			// infinity throws.
			if (jValue == null || jValue.Type != JTokenType.Integer) {
				if (jValue == null || jValue.Type != JTokenType.Float ||
					double.IsNaN((double)jValue) || double.IsPositiveInfinity((double)jValue) || double.IsNegativeInfinity((double)jValue)
				) throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
			}
			// An integer input is converted to a double here, so the enum check always receives a
			// float token.
			ValidateNumber(argData, argPath, (double)jValue);
			ValidateArrayContains(argData, argPath, (JToken)(double)jValue);
		} else if (schemaType == "blob") {
			if (!JsonHelpers.IsByteArrayToken(jValue))
				throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
			// Length limits apply to the element count of the converted byte array.
			ValidateBytes(argData, argPath, jValue.ToObject<byte[]>());
		} else if (schemaType == "string") {
			if (jValue == null || (jValue.Type != JTokenType.String))
				throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
			string s = (string)jValue;
			// This fixed 65536-character cap is checked before the schema's own length keys, so a
			// schema bound cannot raise it.
			if (s.Length > 65536 /*0x10000*/)
				throw new LanriLioException(new TooLongStringError(argPath, 65536L /*0x10000*/, jValue));
			ValidateString(argData, argPath, s);
			// The enum check compares against the original string token.
			ValidateArrayContains(argData, argPath, jValue);
		} else if (schemaType == ResourceStrings.Lookup(20113)) {
			if (jValue == null || jValue.Type != JTokenType.Object)
				throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
		} else {
			throw new LanriLioException(new InvalidTypeError(argPath, schemaType, jValue));
		}
	}
}
