using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

static class TokenConverter {
    #region Public methods

    /// <summary>Converts from a JToken to a different JTokenType without loss.</summary>
    /// <param name="token">The token to convert.</param>
    /// <param name="encoding">The encoding to decode a string as a binary array or to encode a binary array as a string.</param>
    /// <param name="binaryAsArray">A flag denoting whether to encode/decode binaries as JArray or JObject.</param>
    /// <returns>A new converted JToken.</returns>
    public static JToken SafeCast(JToken token, string encoding, bool binaryAsArray) {
        // A missing token is handed back as is, so callers can tell an absent value from a
        // converted one.
        if (JsonTokenHelper.IsMissing(token)) { return token; }
        try {
            // Any failure inside a conversion falls through to the outer catch and returns the
            // original token, so this method never throws for bad input.
            switch (token?.Type) {
                case JTokenType.String: {
                    // A null encoding means no conversion for every token type.
                    if (null == encoding) { return token; }

                    if (encoding == ResourceStrings.Lookup(24967)) {
                        byte[] bytes = JsonHelpers.FromHex((string)token);
                        // With binaryAsArray each byte becomes an integer element, e.g. bytes 0A
                        // FF become [10, 255]; otherwise the byte array is returned as a Bytes
                        // token.
                        if (binaryAsArray) { return new JArray(Array.ConvertAll(bytes, Convert.ToInt32)); }
                        return bytes;
                    }
                    if (encoding == ResourceStrings.Lookup(18277)) {
                        // NaN and infinities are rejected because JSON has no way to write them;
                        // the string stays a string instead.
                        if (!double.TryParse((string)token, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result) || double.IsNaN(result) || double.IsPositiveInfinity(result) || double.IsNegativeInfinity(result)) { return token; }
                        return result;
                    }
                    if (encoding == ResourceStrings.Lookup(18301)) {
                        // A string that does not parse as a long, including one that overflows it,
                        // is returned unchanged.
                        if (!long.TryParse((string)token, out long result)) { return token; }
                        return result;
                    }
                    if (encoding == ResourceStrings.Lookup(18284)) {
                        return JsonTokenHelper.IsTruthy(token);
                    }
                    return token;
                }
                case JTokenType.Integer: {
                    if (null == encoding) { return token; }
                    if (encoding == ResourceStrings.Lookup(18284)) {
                        return JsonTokenHelper.IsTruthy(token);
                    }
                    if (encoding == ResourceStrings.Lookup(24988)) {
                        // Integers are written with Convert.ToString on a long, so the text has no
                        // decimal point.
                        return Convert.ToString((long)token);
                    }
                    if (encoding == ResourceStrings.Lookup(18277)) {
                        return Convert.ToDouble((long)token);
                    }
                    return token;
                }
                case JTokenType.Float: {
                    if (null == encoding) { return token; }
                    if (encoding == ResourceStrings.Lookup(18284)) {
                        return JsonTokenHelper.IsTruthy(token);
                    }
                    if (encoding == ResourceStrings.Lookup(24988)) {
                        // Convert.ToString on a double uses the current culture, so the decimal
                        // separator can differ between devices.
                        return Convert.ToString((double)token);
                    }
                    return token;
                }
                case JTokenType.Boolean: {
                    if (null == encoding) { return token; }
                    if (encoding == ResourceStrings.Lookup(18277)) {
                        return Convert.ToDouble((bool)token);
                    }
                    if (encoding == ResourceStrings.Lookup(18301)) {
                        return Convert.ToInt64((bool)token);
                    }
                    if (encoding == ResourceStrings.Lookup(24988)) {
                        // Lower-cased so the text matches JSON's true and false rather than .NET's
                        // True and False.
                        return Convert.ToString((bool)token).ToLower();
                    }
                    return token;
                }
                case JTokenType.Array:
                case JTokenType.Bytes: {
                    if (null == encoding) { return token; }
                    if (encoding == ResourceStrings.Lookup(24967)) {
                        // An array whose elements do not fit in a byte throws here and is caught
                        // by the outer handler, leaving the token unchanged.
                        byte[] bytes = token.ToObject<byte[]>();
                        if (binaryAsArray) { return new JArray(Array.ConvertAll(bytes, Convert.ToInt32)); }
                        return bytes;
                    }
                    if (encoding == ResourceStrings.Lookup(24988)) {
                        // Hex output is tried first; if the token cannot become a byte array, the
                        // elements are joined as text instead.
                        try {
                            return JsonHelpers.ToHex(token.ToObject<byte[]>());
                        } catch (Exception) {
                            // Do nothing
                        }
                        // Reached only when the byte conversion failed; the cast to JArray throws
                        // for a Bytes token, and the outer catch then returns it unchanged.
                        return string.Join(ResourceStrings.Lookup(11552), ((JArray)token).Select(element => element.ToString()));
                    }
                    return token;
                }
                default:
                    return token;
            }
        } catch (Exception) {
            // Do nothing
        }
        return token;
    }

    /// <summary>
    /// An integer is taken as an index into the instruction's value list when the list exists, e.g.
    /// 1 with list ["a","b"] yields "b"; an index out of range is returned as the integer itself.
    /// </summary>
    private static JToken ValueFromArrayHelper(JObject instruction, JToken innerToken, bool binaryAsArray) {
        if (innerToken != null && innerToken.Type == JTokenType.Integer
            && instruction != null
            && (string)instruction[ResourceStrings.Lookup(6866)] == ResourceStrings.Lookup(24988)
            && instruction[ResourceStrings.Lookup(46193)]?.Type == JTokenType.Array) {
            long index = (long)innerToken;
            if (index < 0 || index >= ((JArray)instruction[ResourceStrings.Lookup(46193)]).Count) { return innerToken; }
            return instruction[ResourceStrings.Lookup(46193)][(int)index];
        }

        // Any other case falls back to a plain encoding conversion named by the instruction, which
        // may be null.
        return SafeCast(innerToken, (string)instruction?[ResourceStrings.Lookup(6866)], binaryAsArray);
    }

    /// <summary>Determines the value in a property described by an instruction.</summary>
    /// <param name="instruction">The instruction describing the value being modified.</param>
    /// <param name="innerProperty">The first properties segment to traverse to the value.</param>
    /// <param name="property">The second properties segment to traverse to the value.</param>
    /// <param name="advInner">The remaining properties segments to traverse to the value.</param>
    /// <param name="defaultValue">The value to convert, returned unchanged if the property is not found.</param>
    /// <param name="binaryAsArray">A flag denoting whether to encode/decode binaries as JArray or JObject.</param>
    /// <returns>The value stored in the property denoted by the instruction.</returns>
    public static JToken ValueFrom(JObject instruction, string innerProperty, string property, string[] advInner, JToken defaultValue, bool binaryAsArray) {
        // The path is the two fixed segments followed by every segment in advInner, in that order.
        var fields = new[] { innerProperty, property };
        fields = fields.Concat(advInner).ToArray();
        JObject targetValue;
        try {
            // A path that cannot be walked to an object returns the caller's value unconverted.
            targetValue = JsonPathValidator.GetRequiredObject(instruction, fields);
        } catch {
            return defaultValue;
        }

        // An object value paired with an instruction of this kind is converted key by key, each
        // key using its own sub-instruction.
        if (defaultValue != null && defaultValue.Type == JTokenType.Object
            && targetValue[ResourceStrings.Lookup(6866)]?.Type == JTokenType.String
            && (string)targetValue[ResourceStrings.Lookup(6866)] == ResourceStrings.Lookup(20113)) {
            JObject tmp = new JObject();
            foreach (KeyValuePair<string, JToken> entry in (JObject)defaultValue) {
                try {
                    JObject v = JsonPathValidator.GetRequiredObject(targetValue, new string[] { ResourceStrings.Lookup(20120), entry.Key });
                    tmp[entry.Key] = ValueFromArrayHelper(v, defaultValue[entry.Key], binaryAsArray);
                } catch {
                    // A key with no sub-instruction or a failed lookup keeps its original value,
                    // so the result always has the same keys as the input.
                    tmp[entry.Key] = entry.Value;
                }
            }
            return tmp;
        }

        return ValueFromArrayHelper(targetValue, defaultValue, binaryAsArray);
    }

    /// <summary>Converts several JTokens given in a dictionary format into JTokens in the same position of a list.</summary>
    /// <param name="instruction">The instruction describing the value being modified.</param>
    /// <param name="innerProperty">The first properties segment to traverse to the values.</param>
    /// <param name="property">The property to retrieve.</param>
    /// <param name="defaultValue">The JObject dictionary of tokens to convert.</param>
    /// <param name="binaryAsArray">A flag denoting whether to encode/decode binaries as JArray or JObject.</param>
    /// <returns>A new JObject dictionary of converted tokens.</returns>
    public static JObject ValueFrom(JObject instruction, string innerProperty, string property, JObject defaultValue, bool binaryAsArray) {

        JObject targetValue;
        try {
            // The instruction path ends in a fixed segment under which each key of defaultValue
            // has its own instruction.
            targetValue = JsonPathValidator.GetRequiredObject(instruction, new string[] { innerProperty, ResourceStrings.Lookup(23618), property, ResourceStrings.Lookup(6578) });
        } catch {
            return defaultValue;
        }

        JObject tmp = new JObject();
        // A null defaultValue throws here once the path lookup has succeeded.
        foreach (KeyValuePair<string, JToken> entry in defaultValue) {
            try {
                JObject v = JsonPathValidator.GetRequiredObject(targetValue, new string[] { entry.Key });
                tmp[entry.Key] = ValueFromArrayHelper(v, entry.Value, binaryAsArray);
            } catch {
                tmp[entry.Key] = entry.Value;
            }
        }
        return tmp;
    }

    /// <summary>Determines the value in a property described by an instruction.</summary>
    /// <param name="i">The instruction describing the value being modified.</param>
    /// <param name="a">The first properties segment to traverse to the value.</param>
    /// <param name="o">The second properties segment to traverse to the value.</param>
    /// <param name="p">The remaining properties segments to traverse to the value.</param>
    /// <param name="d">The default value to return if the property is not found.</param>
    /// <param name="b">A flag denoting whether to encode/decode binaries as JArray or JObject.</param>
    /// <returns>The value stored in the property denoted by the instruction.</returns>
    public static JToken ValueFrom(JObject i, string a, string o, string p, JToken d, bool b) {
        return ValueFrom(i, a, o, new string[] { p }, d, b);
    }

    public static JToken ValueFrom(JObject i, string a, string p, JToken d) {
        // The cast throws when that member exists but is not an object; when it is missing, a null
        // instruction reaches the path lookup.
        return ValueFrom((JObject)i[ResourceStrings.Lookup(21004)], a, ResourceStrings.Lookup(23618), new string[] { p, ResourceStrings.Lookup(6572) }, d, false);
    }

    public static JToken ValueFromCl(JObject i, string a, string p, JToken d, bool b) {
        return ValueFrom((JObject)i[ResourceStrings.Lookup(45665)], a, ResourceStrings.Lookup(23208), p, d, b);
    }

    public static JToken ValueFromClPar(JObject i, string a, string p, JToken d, bool b) {
        return ValueFrom((JObject)i[ResourceStrings.Lookup(21004)], a, ResourceStrings.Lookup(23208), p, d, b);
    }

    public static JToken ValueFromPar(JObject i, string a, string p, JToken d, bool b) {
        return ValueFrom((JObject)i[ResourceStrings.Lookup(45665)], a, ResourceStrings.Lookup(23618), new string[] { p, ResourceStrings.Lookup(6572) }, d, b);
    }

    public static JObject ValueFromPar(JObject i, string a, string p, JObject d) {
        // Binaries are always returned as JArray in this overload.
        return ValueFrom((JObject)i[ResourceStrings.Lookup(21004)], a, p, d, true);
    }

    #endregion
}
