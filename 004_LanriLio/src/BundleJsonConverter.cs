/*
 * Converts an Android Bundle to a Newtonsoft JSON tree and back, keeping each value's Java type so
 * that the read side can choose the matching Put call. ToJsonObject walks the bundle's keys and
 * sorts each value with the Is* predicates. It writes one entry object per key, holding "key", a
 * short type code under "SType" and the data under "value". Entries go into the "Bundle.extras"
 * array, except the one for a null key, which is stored under "payload". ToBundle reads that shape
 * back and passes each entry to SetValue, which checks the JSON token type for the code and stores
 * the value; nested bundles recurse in both directions.
 */
using Android.OS;
using Java.Lang;
using Newtonsoft.Json.Linq;

internal static class BundleJsonConverter
{
    /// <summary>
    /// The single-value predicates test the managed wrapper type of a Bundle value. A null value
    /// fails each test that ToJsonObject uses, so it falls through to that method's "nType" branch.
    /// </summary>
    public static bool IsBoolean(Java.Lang.Object cs)
    {
        return cs is Boolean;
    }
    /// <summary>
    /// True only when cs2 is a Java array whose element class can be assigned to cs. Callers pass
    /// the primitive class, such as the one for boolean, which is assignable only from itself. So
    /// boolean[] matches, while a boxed Boolean[] does not.
    /// </summary>
    private static bool IsArrayAssignableFrom(Java.Lang.Class cs, Java.Lang.Object cs2)
    {
        return !(cs2 is null) && cs2.Class.IsArray && cs.IsAssignableFrom(cs2.Class.ComponentType);
    }
    public static bool IsBooleanArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Boolean.Type, cs);
    }
    public static bool IsCharSequence(Java.Lang.Object cs)
    {
        return cs is ICharSequence;
    }
    public static bool IsByte(Java.Lang.Object cs)
    {
        return cs is Byte;
    }
    public static bool IsByteArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Byte.Type, cs);
    }
    public static bool IsChar(Java.Lang.Object cs)
    {
        return cs is Character;
    }
    public static bool IsCharArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Character.Type, cs);
    }
    /// <summary>
    /// Compares the exact canonical class name. A String[] is named "java.lang.String[]", so it
    /// fails here and is left for IsStringArray; only arrays declared with the CharSequence element
    /// type pass.
    /// </summary>
    public static bool IsCharSequenceArray(Java.Lang.Object cs)
    {
        if (cs is null || !cs.Class.IsArray)
            return false;
        return "java.lang.CharSequence[]" == cs.Class.CanonicalName;
    }
    public static bool IsDouble(Java.Lang.Object cs)
    {
        return cs is Double;
    }
    public static bool IsDoubleArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Double.Type, cs);
    }
    public static bool IsFloat(Java.Lang.Object cs)
    {
        return cs is Float;
    }
    public static bool IsFloatArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Float.Type, cs);
    }
    public static bool IsInteger(Java.Lang.Object cs)
    {
        return cs is Integer;
    }
    public static bool IsIntegerArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Integer.Type, cs);
    }
    /// <summary>
    /// Treats cs as an ArrayList. A value whose wrapper is not an ArrayList gives false through the
    /// caught cast exception. An empty list gives true, because no element fails the check.
    /// </summary>
    public static bool IsIntegerList(Java.Lang.Object cs)
    {
        try {
            var list = (Java.Util.ArrayList)cs;
            for (var i = 0; i < list.Size(); ++i)
                if (!IsInteger(list.Get(i)))
                    return false;
            return true;
        } catch (global::System.InvalidCastException) {
            return false;
        }
    }
    /// <summary>
    /// Same scheme as IsIntegerList, with each element tested by IsCharSequence, so String elements
    /// also count.
    /// </summary>
    public static bool IsCharSequenceList(Java.Lang.Object cs)
    {
        try {
            var list = (Java.Util.ArrayList)cs;
            for (var i = 0; i < list.Size(); ++i)
                if (!IsCharSequence(list.Get(i)))
                    return false;
            return true;
        } catch (global::System.InvalidCastException) {
            return false;
        }
    }
    public static bool IsLong(Java.Lang.Object cs)
    {
        return cs is Long;
    }
    public static bool IsLongArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Long.Type, cs);
    }
    public static bool IsShort(Java.Lang.Object cs)
    {
        return cs is Short;
    }
    public static bool IsShortArray(Java.Lang.Object cs)
    {
        return IsArrayAssignableFrom(Java.Lang.Short.Type, cs);
    }
    public static bool IsSize(Java.Lang.Object cs)
    {
        return cs is Android.Util.Size;
    }
    public static bool IsSizeF(Java.Lang.Object cs)
    {
        return cs is Android.Util.SizeF;
    }
    public static bool IsString(Java.Lang.Object cs)
    {
        return cs is String;
    }
    /// <summary>
    /// Same exact-name rule as IsCharSequenceArray. A CharSequence[] holding only strings still
    /// fails here, because its declared array class differs.
    /// </summary>
    public static bool IsStringArray(Java.Lang.Object cs)
    {
        if (cs is null || !cs.Class.IsArray)
            return false;
        return "java.lang.String[]" == cs.Class.CanonicalName;
    }
    /// <summary>
    /// Same scheme as IsIntegerList, but only java.lang.String elements pass.
    /// </summary>
    public static bool IsStringList(Java.Lang.Object cs)
    {
        try {
            var list = (Java.Util.ArrayList)cs;
            for (var i = 0; i < list.Size(); ++i)
                if (!IsString(list.Get(i)))
                    return false;
            return true;
        } catch (global::System.InvalidCastException) {
            return false;
        }
    }
    public static bool IsBundle(Java.Lang.Object cs)
    {
        return cs is Bundle;
    }
    /// <summary>
    /// Stores one JSON entry in bundle under key, which is null for the payload entry. vtoken must
    /// be an object with a string "SType" code. Its "value" token is checked against the token
    /// types that code allows before any conversion. Any mismatch throws ArgumentException naming
    /// the key, so one bad entry aborts the whole ToBundle call.
    /// </summary>
    private static void SetValue(Bundle bundle, string key, JToken vtoken)
    {
        var vobj = vtoken as JObject;
        if (vobj is null)
            throw new global::System.ArgumentException($"value of '{key}' SType[] is not of SType JObject");
        var valueAsObj = (JObject)vtoken;
        var typeToken = valueAsObj["SType"];
        if (typeToken is null || typeToken.Type != JTokenType.String)
            throw new global::System.ArgumentException($"value of '{key}' SType[] is missing JSON type property [SType]");

        var dataToken = valueAsObj["value"];
        var valueType = (string)typeToken;
        // Each case reverses one branch of ToJsonObject. A code added there needs a matching case
        // here; without one, reading it back hits the default and throws.
        switch (valueType) {
        // Only a JSON true or false is accepted, so a string such as "true" is rejected.
        case "b":
            if (dataToken.Type != JTokenType.Boolean)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutBoolean(key, (bool)dataToken);
            return;
        case "bs":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var boolArray = (JArray)dataToken;
            var boolVals = new bool[boolArray.Count];
            // Elements are checked one by one, and the message carries the failing index: [true,
            // false, 1] fails at element 2.
            for (var i = 0; i < boolArray.Count; ++i) {
                var jsonBoolElemVal = boolArray[i];
                if (jsonBoolElemVal.Type != JTokenType.Boolean)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonBoolElemVal.Type}'");

                boolVals[i] = (bool)boolArray[i];
            }
            bundle.PutBooleanArray(key, boolVals);
            return;
        // The nested object must have the shape ToJsonObject produces, because ToBundle is applied
        // to it recursively.
        case "Bundle":
            if (dataToken.Type != JTokenType.Object)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutBundle(key, ((JObject)dataToken).ToBundle());
            return;
        // Requires an integer token and reads it as a signed byte, matching the sbyte that
        // ToJsonObject writes, so the expected JSON range is -128 to 127.
        case "by":
            if (dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutByte(key, (sbyte)dataToken);
            return;
        // Elements are not type-checked in this case. Each is read as a long and cut, without
        // overflow checks, to its low 8 bits, which turns the signed values written by
        // ToJsonObject back into the same bits. For example, -1 becomes 255, 127 stays 127 and 256
        // would become 0.
        case "bys":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var byteArray = (JArray)dataToken;
            var byteVals = new byte[byteArray.Count];
            for (var i = 0; i < byteArray.Count; ++i) {
                byteVals[i] = unchecked((byte)(long)byteArray[i]);
            }
            bundle.PutByteArray(key, byteVals);
            return;
        // A char travels as a one-character string. "" or "ab" throws, since only length 1 maps to
        // a single char.
        case "c":
            if (dataToken.Type != JTokenType.String)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var val = (string)dataToken;
            if (val.Length != 1)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] has wrong length '{val.Length}'");
            bundle.PutChar(key, val[0]);
            return;
        // The whole string becomes the char array, one element per UTF-16 code unit; an empty
        // string gives an empty array.
        case "chs":
            if (dataToken.Type != JTokenType.String)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutCharArray(key, ((string)dataToken).ToCharArray());
            return;
        // The text is wrapped in a java.lang.String to fit the CharSequence parameter.
        case "cs":
            if (dataToken.Type != JTokenType.String)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutCharSequence(key, new Java.Lang.String((string)dataToken));
            break;
        // Each element must be a JSON string and is wrapped the same way as in the "cs" case.
        case "css":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var csArray = (JArray)dataToken;
            var strVals = new ICharSequence[csArray.Count];
            for (var i = 0; i < csArray.Count; ++i) {
                var jsonStrElemVal = csArray[i];
                if (jsonStrElemVal.Type != JTokenType.String)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonStrElemVal.Type}'");

                strVals[i] = new Java.Lang.String((string)csArray[i]);
            }
            bundle.PutCharSequenceArray(key, strVals);
            return;
        // Accepts integer tokens as well as floats, so 3 is stored as 3.0.
        case "d":
            if (dataToken.Type != JTokenType.Float && dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutDouble(key, (double)(double)dataToken);
            return;
        case "ds":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var dArray = (JArray)dataToken;
            var dVals = new double[dArray.Count];
            // Same per-element rule as the single "d" case, so [1, 2.5] gives {1.0, 2.5}.
            for (var i = 0; i < dArray.Count; ++i) {
                var jsonDbleElemVal = dArray[i];
                if (jsonDbleElemVal.Type != JTokenType.Float && jsonDbleElemVal.Type != JTokenType.Integer)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonDbleElemVal.Type}'");

                dVals[i] = (double)(double)dArray[i];
            }
            bundle.PutDoubleArray(key, dVals);
            return;
        // Same rule as "d", but narrowed to float, so a value such as 0.1 keeps only float
        // precision.
        case "f":
            if (dataToken.Type != JTokenType.Float && dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutFloat(key, (float)(float)dataToken);
            return;
        case "fs":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var fArray = (JArray)dataToken;
            var fVals = new float[fArray.Count];
            for (var i = 0; i < fArray.Count; ++i) {
                var jsonFloatElemVal = fArray[i];
                if (jsonFloatElemVal.Type != JTokenType.Float && jsonFloatElemVal.Type != JTokenType.Integer)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonFloatElemVal.Type}'");

                fVals[i] = (float)(float)fArray[i];
            }
            bundle.PutFloatArray(key, fVals);
            return;
        // Only integer tokens pass, so 2.0, written as a float token, is rejected even though it
        // is a whole number.
        case "i":
            if (dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutInt(key, (int)dataToken);
            return;
        case "ins":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var iArray = (JArray)dataToken;
            var iVals = new int[iArray.Count];
            for (var i = 0; i < iArray.Count; ++i) {
                var jsonIntElemVal = iArray[i];
                if (jsonIntElemVal.Type != JTokenType.Integer)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonIntElemVal.Type}'");

                iVals[i] = (int)iArray[i];
            }
            bundle.PutIntArray(key, iVals);
            return;
        case "l":
            if (dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutLong(key, (long)dataToken);
            return;
        // Long arrays use the code "lo", and the write side uses the same string.
        case "lo":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var lArray = (JArray)dataToken;
            var lVals = new long[lArray.Count];
            for (var i = 0; i < lArray.Count; ++i) {
                var jsonLongElemVal = lArray[i];
                if (jsonLongElemVal.Type != JTokenType.Integer)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonLongElemVal.Type}'");

                lVals[i] = (long)lArray[i];
            }
            bundle.PutLongArray(key, lVals);
            return;
        // "s" is a short, while a String uses "s8". Mixing them up sends the wrong token type and
        // throws.
        case "s":
            if (dataToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutShort(key, (short)dataToken);
            return;
        case "ss":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var sArray = (JArray)dataToken;
            var sVals = new short[sArray.Count];
            for (var i = 0; i < sArray.Count; ++i) {
                var jsonShrtElemVal = sArray[i];
                if (jsonShrtElemVal.Type != JTokenType.Integer)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonShrtElemVal.Type}'");

                sVals[i] = (short)sArray[i];
            }
            bundle.PutShortArray(key, sVals);
            return;
        // A Size is an object with integer "width" and "height". Each property is checked
        // separately, and the message carries the token type found, or "**missing**" when the
        // property is absent.
        case "Sz":
            if (dataToken.Type != JTokenType.Object)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var szToken = (JObject)dataToken;
            var weToken = szToken["width"];
            var heToken = szToken["height"];
            if (weToken is null || weToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] has no or different Type for property 'width' than '{weToken?.Type.ToString() ?? "**missing**"}'");
            if (heToken is null || heToken.Type != JTokenType.Integer)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] has no or different Type for property 'height' than '{heToken?.Type.ToString() ?? "**missing**"}'");
            bundle.PutSize(key, new Android.Util.Size((int)weToken, (int)heToken));
            return;
        // Unlike "Sz", this case accepts integer or float width and height, so {"width": 2,
        // "height": 1.5} gives a SizeF of 2 by 1.5.
        case "SzF":
            if (dataToken.Type != JTokenType.Object)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var sztoken = (JObject)dataToken;
            var wetoken = sztoken["width"];
            var hetoken = sztoken["height"];
            if (wetoken is null || (wetoken.Type != JTokenType.Float && wetoken.Type != JTokenType.Integer))
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] has no or different Type for property 'width' than '{wetoken?.Type.ToString() ?? "**missing**"}'");
            if (hetoken is null || (hetoken.Type != JTokenType.Float && hetoken.Type != JTokenType.Integer))
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] has no or different Type for property 'height' than '{hetoken?.Type.ToString() ?? "**missing**"}'");
            bundle.PutSizeF(key, new Android.Util.SizeF((float)(float)wetoken, (float)(float)hetoken));
            return;
        case "s8":
            if (dataToken.Type != JTokenType.String)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            bundle.PutString(key, (string)dataToken);
            return;
        // Every element must be a JSON string; an empty array gives an empty string[].
        case "s8s":
            if (dataToken.Type != JTokenType.Array)
                throw new global::System.ArgumentException($"value of '{key}' SType[{typeToken}] is of wrong Type '{typeToken.Type}'");
            var s8Array = (JArray)dataToken;
            var strVals2 = new string[(s8Array.Count)];
            for (var i = 0; i < s8Array.Count; ++i) {
                var jsonStrElemVal = s8Array[i];
                if (jsonStrElemVal.Type != JTokenType.String)
                    throw new global::System.ArgumentException($"element {i} of value of '{key}' SType[{typeToken}] is of wrong Type '{jsonStrElemVal.Type}'");

                strVals2[i] = (string)s8Array[i];
            }
            bundle.PutStringArray(key, strVals2);
            return;
        // Entries written for values that ToJsonObject could not sort, null values included, are
        // skipped, so those keys are absent from the rebuilt bundle.
        case "nType":
            return;
        // Any other code throws, including one that differs only in letter case.
        default:
            throw new global::System.ArgumentException("no handler for SType '" + (string)valueType + "'");
        }
    }
    /// <summary>
    /// Builds a new Bundle from the shape ToJsonObject writes. A missing "Bundle.extras" or
    /// "payload" is skipped, so an empty JSON object gives an empty bundle. An extras value that is
    /// not an array throws.
    /// </summary>
    public static Bundle ToBundle(this JObject jobj)
    {
        var bundle = new Bundle();
        var jarrElem = jobj["Bundle.extras"];
        var jelemData = jobj["payload"];
        if (!(jarrElem is null)) {
            if (!(jarrElem is JArray))
                throw new global::System.ArgumentException("Bundle 'Bundle.extras' element is no JArray");
            // Each array element is itself the entry passed to SetValue, so its "key", "SType" and
            // "value" sit side by side. Entries are applied in array order, so a repeated key
            // keeps the value of the last entry, because a Bundle put replaces an existing
            // mapping.
            foreach (var elem1 in (JArray)jarrElem) {
                if (elem1.Type != JTokenType.Object)
                    throw new global::System.ArgumentException($"Bundle 'Bundle.extras' contains non JObject child '{elem1}'");
                var jobj1Elem = (JObject)elem1;
                var elemKeyElem = jobj1Elem["key"];
                if (elemKeyElem is null || elemKeyElem.Type != JTokenType.String)
                    throw new global::System.ArgumentException($"'key' element is null or not of JTokenType 'String' '{elemKeyElem}'");
                var key = elemKeyElem.ToObject<string>();
                SetValue(bundle, key, jobj1Elem);
            }
        }
        // The payload entry is stored under a null key after all extras; its own "key" property is
        // not read.
        if (!(jelemData is null))
            SetValue(bundle, null, jelemData);
        return bundle;
    }
    /// <summary>
    /// Serializes bundle into {"Bundle.extras": [...], "payload": {...}}, the shape that ToBundle
    /// reads. Each value is sorted by its runtime Java type, and the getter for that type then
    /// supplies the data.
    /// </summary>
    public static JObject ToJsonObject(this Bundle bundle)
    {
        var bjobj = new JObject();
        var jarray = new JArray();
        JObject jobjData = null;

        // Bundle keys are unique, so at most one entry can have a null key and land in the payload
        // slot.
        foreach (var key in bundle.KeySet()) {
            var bep = new JObject();
            bep["key"] = key;

            // Get returns the stored object untyped. It drives the type tests; except for nested
            // bundles, the typed getter in each branch fetches the value itself.
            var vobj = bundle.Get(key);

            // Branch order matters where types overlap: String also implements CharSequence, so
            // the "cs" branch excludes strings and lets them reach "s8". The array checks need an
            // array class, so they never catch a single value.
            if (IsBoolean(vobj)) {
                bep["SType"] = "b";
                bep["value"] = bundle.GetBoolean(key);
            } else if (IsBooleanArray(vobj)) {
                bep["SType"] = "bs";
                bep["value"] = new JArray(bundle.GetBooleanArray(key));
            } else if (IsBundle(vobj)) {
                bep["SType"] = "Bundle";
                // Nested bundles recurse, so the value becomes a full object with its own
                // "Bundle.extras" array.
                bep["value"] = ((Bundle)vobj).ToJsonObject();
            } else if (IsByte(vobj)) {
                bep["SType"] = "by";
                bep["value"] = bundle.GetByte(key);
            } else if (IsByteArray(vobj)) {
                bep["SType"] = "bys";
                var jbytArray = new JArray();
                var bytArray = bundle.GetByteArray(key);
                // Each unsigned managed byte is written as sbyte, matching Java's signed byte. So
                // 255 is written as -1, and the "bys" case of ToBundle maps it back to 255.
                for (var i = 0; i < bytArray.Length; i++) {
                    jbytArray.Add((sbyte)bytArray[i]);
                }
                bep["value"] = jbytArray;
            } else if (IsChar(vobj)) {
                bep["SType"] = "c";
                // A single char is written as a one-character string, the form the "c" case
                // requires on read.
                bep["value"] = new string(new[] { bundle.GetChar(key) });
            } else if (IsCharArray(vobj)) {
                bep["SType"] = "chs";
                bep["value"] = new string(bundle.GetCharArray(key));
            } else if (!IsString(vobj) && IsCharSequence(vobj)) {
                bep["SType"] = "cs";
                bep["value"] = bundle.GetCharSequence(key);
            } else if (IsCharSequenceArray(vobj)) {
                bep["SType"] = "css";
                bep["value"] = new JArray(bundle.GetCharSequenceArray(key));
            } else if (IsDouble(vobj)) {
                bep["SType"] = "d";
                bep["value"] = bundle.GetDouble(key);
            } else if (IsDoubleArray(vobj)) {
                bep["SType"] = "ds";
                bep["value"] = new JArray(bundle.GetDoubleArray(key));
            } else if (IsFloat(vobj)) {
                bep["SType"] = "f";
                bep["value"] = bundle.GetFloat(key);
            } else if (IsFloatArray(vobj)) {
                bep["SType"] = "fs";
                bep["value"] = new JArray(bundle.GetFloatArray(key));
            } else if (IsInteger(vobj)) {
                bep["SType"] = "i";
                bep["value"] = (int)bundle.GetInt(key);
            } else if (IsIntegerArray(vobj)) {
                bep["SType"] = "ins";
                bep["value"] = new JArray(bundle.GetIntArray(key));
            } else if (IsLong(vobj)) {
                bep["SType"] = "l";
                bep["value"] = bundle.GetLong(key);
            } else if (IsLongArray(vobj)) {
                bep["SType"] = "lo";
                bep["value"] = new JArray(bundle.GetLongArray(key));
            } else if (IsShort(vobj)) {
                bep["SType"] = "s";
                bep["value"] = bundle.GetShort(key);
            } else if (IsShortArray(vobj)) {
                bep["SType"] = "ss";
                bep["value"] = new JArray(bundle.GetShortArray(key));
            } else if (IsSize(vobj)) {
                bep["SType"] = "Sz";
                var sz = bundle.GetSize(key);
                bep["value"] = new JObject();
                // Width and height go into a nested object, the form that the "Sz" and "SzF" cases
                // read.
                bep["value"]["width"] = sz.Width;
                bep["value"]["height"] = sz.Height;
            } else if (IsSizeF(vobj)) {
                bep["SType"] = "SzF";
                var szf = bundle.GetSizeF(key);
                bep["value"] = new JObject();
                bep["value"]["width"] = szf.Width;
                bep["value"]["height"] = szf.Height;
            } else if (IsString(vobj)) {
                bep["SType"] = "s8";
                bep["value"] = bundle.GetString(key);
            } else if (IsStringArray(vobj)) {
                bep["SType"] = "s8s";
                bep["value"] = new JArray(bundle.GetStringArray(key));
            } else {
                bep["SType"] = "nType";
                bep["value"] = null;
            }
            // The entry for the null key is kept apart as the payload instead of joining the
            // array.
            if (key is null)
                jobjData = bep;
            else
                jarray.Add(bep);
        }
        // The extras array is always written, even when empty, while "payload" appears only if the
        // bundle had a null key.
        bjobj["Bundle.extras"] = jarray;
        if (!(jobjData is null))
            bjobj["payload"] = jobjData;
        return bjobj;
    }
}
