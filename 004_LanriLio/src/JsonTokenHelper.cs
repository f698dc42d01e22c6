/*
 * Provides JavaScript-like helpers over Newtonsoft JTokens: the safe-integer range, null/undefined
 * and falsy tests, converting strings to and from bytes by a coding name, compact serialization,
 * and a rough size count. The methods are independent of each other, apart from IsTruthy negating
 * IsFalsy. The only shared state is a logger, which is used only for token types that IsFalsy does
 * not handle.
 */
using LanriLio;
using LanriLio.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

internal static class JsonTokenHelper
{
	private static readonly Logger logger = Logger.GetInstance(nameof(JsonTokenHelper), "Main");

	public static readonly long MaxSafeInteger = 9007199254740991; // 2^53-1
	public static readonly long MinSafeInteger = -9007199254740991; // -(2^53-1)

	public static bool IsSafeInteger(double value)
	{
		// Values in range pass only if they have no fractional part, e.g. 3.5 truncates to 3 and
		// fails, and 2^53 is above the maximum.
		if (value >= MinSafeInteger && value <= MaxSafeInteger)
			return value == (long)value;
		return false;
	}
	public static bool IsSafeInteger(JToken token)
	{
		// Only Integer tokens count; a Float token holding 5.0 is rejected here.
		if (null == token || JTokenType.Integer != token.Type)
			return false;
		if ((long)token < MinSafeInteger)
			return false;
		return (long)token <= MaxSafeInteger;
	}

	public static bool IsMissing(JToken token)
	{
		// Types: null and undefined
		if (null == token || token.Type == JTokenType.Null)
			return true;
		return token.Type == JTokenType.Undefined;
	}

	public static bool IsTruthy(JToken token)
	{
		return !IsFalsy(token);
	}

	public static bool IsFalsy(JToken token)
	{
		// token must not be null, because its Type is read with no check.
		switch (token.Type)
		{
			case JTokenType.Object:
				return false;
			case JTokenType.Array:
				return false;
			case JTokenType.Integer:
				return (long)token == 0;
			case JTokenType.Float:
				// NaN == 0 is false in C#!!! Have to test, NaN!
				return (double)token == 0 || double.IsNaN((double)token);
			case JTokenType.String:
				return ((string)token).Length == 0;
			case JTokenType.Boolean:
				return !(bool)token;
			case JTokenType.Null:
			case JTokenType.Undefined:
				// Types: null and undefined
				return true;
			default:
				// Unhandled types are logged and then treated as truthy through the return false
				// below.
				logger.Error(string.Format("JValueExtension.IsEmpty(): Unhandled case `{0}`!", token.Type));
				break;
		}
		return false;
	}

	/// <summary>
	/// Convert a JSON string value to bytes using the given coding.
	/// </summary>
	/// <param name="token">
	/// A <see cref="JToken"/> holding a string
	/// </param>
	/// <param name="coding">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="JToken"/> holding the bytes
	/// </returns>
	public static JToken EncodeString(JToken token, string coding)
	{
		// Verify type
		if (token == null || token.Type != JTokenType.String)
			throw new ArgumentException("value should be JSON.string");
		byte[] buf;
		switch (coding)
		{
			case "utf8":
				buf = Encoding.UTF8.GetBytes((string)token);
				break;
			case "hex":
				buf = JsonHelpers.FromHex((string)token);
				break;
			case "ascii":
				buf = Encoding.ASCII.GetBytes((string)token);
				break;
			case "base64":
				buf = Convert.FromBase64String((string)token);
				break;
			case "utf16le":
				buf = Encoding.Unicode.GetBytes((string)token);
				break;
			case "ucs2":
				buf = Encoding.GetEncoding("ucs2").GetBytes((string)token);
				break;
			default:
				throw new ArgumentException("coding was not 'utf8', 'hex', 'ascii', 'base64', 'utf16le', or 'ucs2'");

		}
		// The byte[] becomes a Bytes JToken by implicit conversion.
		return buf;
	}

	/// <summary>
	/// Convert a JSON bytes value to a string using the given coding.
	/// </summary>
	/// <param name="token">
	/// A <see cref="JToken"/> holding bytes
	/// </param>
	/// <param name="encoding">
	/// A <see cref="System.String"/>
	/// </param>
	/// <returns>
	/// A <see cref="JToken"/> holding the string
	/// </returns>
	public static JToken DecodeBytes(JToken token, string encoding)
	{
		// Verify type
		if (token == null || token.Type != JTokenType.Bytes)
			throw new ArgumentException("value should be JSON.string");
		string str;
		switch (encoding)
		{
			case "utf8":
				str = Encoding.UTF8.GetString((byte[])token);
				break;
			case "hex":
				// BitConverter gives "0A-FF"; removing dashes and lowercasing gives "0aff".
				str = BitConverter.ToString((byte[])token).Replace("-", "").ToLower();
				break;
			case "ascii":
				byte[] input = (byte[])token;
				byte[] buf = new byte[input.Length];
				for (int idx = 0; idx < input.Length; ++idx)
					buf[idx] = (byte)(input[idx] & 0x7f);
				str = Encoding.ASCII.GetString(buf);
				break;
			case "base64":
				str = Convert.ToBase64String((byte[])token);
				break;
			case "utf16le":
				str = Encoding.Unicode.GetString((byte[])token);
				break;
			case "ucs2":
				str = Encoding.GetEncoding("ucs2").GetString((byte[])token);
				break;
			default:
				throw new ArgumentException("coding was not 'utf8', 'hex', 'ascii', 'base64', 'utf16le', or 'ucs2'");
		}

		return str;
	}
	public static string ToJsonString(JToken token)
	{
		var settings = new JsonSerializerSettings()
		{
			Formatting = Formatting.None
		};
		// Only the top-level token's type picks the converter, so floats or bytes nested inside
		// objects or arrays get no extra converter.
		switch (token?.Type)
		{
			case JTokenType.Float:
				settings.Converters.Add(new NullableNumberConverter());
				break;
			case JTokenType.Bytes:
				settings.Converters.Add(new ByteArrayJsonConverter());
				break;
			default:
				/* Nothing to do */
				break;
		}
		return JsonConvert.SerializeObject(token, settings);
	}

	public static int EstimateSize(JToken token)
	{
		// Each token counts 1, containers and scalars add 1 more, and keys, strings and bytes also
		// add their length. Example: {"a":"bc"} gives 2 for the object, 2 for the key, and 4 for
		// the string, which is 8. A null reference counts 0, and a Null token counts 1.
		int size = 0;
		if (null != token)
		{
			++size;
			switch (token.Type)
			{
				case JTokenType.Object:
					++size;
					foreach (var item in (JObject)token)
					{
						size += 1 + item.Key.Length;
						size += EstimateSize(item.Value);
					}
					break;
				case JTokenType.Array:
					++size;
					foreach (JToken child in (JArray)token)
						size += EstimateSize(child);
					break;
				case JTokenType.Integer:
					++size;
					break;
				case JTokenType.Float:
					++size;
					break;
				case JTokenType.String:
					size += 1 + ((string)token).Length;
					break;
				case JTokenType.Boolean:
					++size;
					break;
				case JTokenType.Bytes:
					size += 1 + ((byte[])token).Length;
					break;
				default:
					/* Simply ignore these types */
					break;
			}
		}
		return size;
	}
}
