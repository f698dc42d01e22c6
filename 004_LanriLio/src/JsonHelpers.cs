/*
 * Converts between hex strings, byte arrays and JSON tokens, and makes key-sorted deep copies of
 * JSON objects. One shared routine, Cast, parses every hex input. It checks the length and strips
 * a "0x" or "#" prefix. It then passes each parsed byte to a constructor and setter supplied by
 * the caller, so the same loop fills either a byte array or a JArray.
 */
using System;
using System.Linq;
using System.Text;
using LanriLio;
using Newtonsoft.Json.Linq;

static class JsonHelpers {
  public static byte[] ToBytes (JObject obj) => Encoding.UTF8.GetBytes(obj.ToString(Newtonsoft.Json.Formatting.None));

  public static JObject SortedCopy (JObject obj) => (JObject)Transform(obj);
  
  static JToken Transform (JToken token) {
    if (token is JObject obj)
    {
      var result = new JObject();
      // Properties are reordered by name and their values are transformed recursively, so objects
      // nested inside arrays come out sorted too.
      foreach (var property in obj.Properties().ToList().OrderBy(p => p.Name)) result[property.Name] = Transform(property.Value);
      return result;
    }
    if (token is JArray array)
    {
      var result = new JArray();
      foreach (var t in array) result.Add(Transform(t));
      return result;
    }
   
    return token;
  }

  static object Cast (string hexString, Func<int, object> ctor, Action<object, byte> setter) {
    // The prefix is left out of the length check, so only the digits themselves must pair up.
    if ((hexString.StartsWith("#") ? hexString.Length - 1 : hexString.Length) % 2 != 0) 
      throw new LanriLioException(new LanriLioError(Strings.Decoding_Invalid_Hex, true));
    
    // Only the digits remain after this; for example "#0A1B" passes the check as 4 digits and
    // becomes "0A1B", giving bytes 0x0A and 0x1B.
    if (hexString.StartsWith("0x") || hexString.StartsWith("#")) hexString = hexString.Substring(hexString.StartsWith("#") ? 1 : 2);
    
    // The byte count lets FromHex size its array; HexToJArray ignores it.
    var result = ctor(hexString.Length / 2);
    for (var idx = 0; idx < hexString.Length / 2; idx++)
    {
      var tmp = hexString.Substring(2 * idx, 2);
      try {
        setter(result, Convert.ToByte(tmp, 16));
      }
      catch (FormatException) {
        // A pair that is not hex, such as "G1", surfaces as this error instead of a
        // FormatException.
        throw new LanriLioException(new LanriLioError(Strings.Constant_not_a_byte_array, true));
      }
    }

    return result;
  }

  /// <summary>
  /// Converts a binary array to a hex string
  /// </summary>
  public static string ToHex (byte[] arr) {
    var builder = new StringBuilder(arr.Length * 2);

    foreach (var value in arr)
    {
      // X2 writes two uppercase digits with no prefix, so {10, 255} becomes "0AFF".
      builder.AppendFormat("{0:X2}", value);
    }

    return builder.ToString();
  }

  /// <summary>
  /// Tries to load a hex string into a byte array
  /// </summary>
  public static byte[] FromHex (string hexString) {
    var position = 0;
    // The captured position advances with each call, so bytes fill the array in order.
    return (byte[])Cast(hexString, n => new byte[n], (o, b) => ((byte[])o)[position++] = b);
  }
  
  /// <summary>
  /// Load a hex string into a <c>JArray</c>
  /// </summary>
  public static JArray HexToJArray (string hexString) => 
    (JArray)Cast(hexString, _ => new JArray(), (o, b) => ((JArray)o).Add(b));

  public static bool IsByteArrayToken (JToken tok) {
    if (tok?.Type == JTokenType.Bytes)
      return true;
    if (tok?.Type != JTokenType.Array)
      return false;

    foreach (var item in (JArray)tok)
      if (item == null || item.Type != JTokenType.Integer || (int)item < 0 || (int)item > 255) 
        return false;
    
    return true;
  }

  public static bool ContainsValue<T>(this JArray arr, T o) {
    return arr.Any(v => 
      {
        try {
          // Elements that cannot be converted to T count as a non-match rather than throwing.
          return v.ToObject<T>() is T t && t.Equals(o);
        } catch (Newtonsoft.Json.JsonException) {
          return false;
        }
      }
    );
  }
}
