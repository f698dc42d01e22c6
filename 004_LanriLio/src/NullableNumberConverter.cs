/*
 * Json.NET converter that writes double and float values for output only. NaN and infinities are
 * turned into null, and whole numbers are written without a fractional part.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

internal class NullableNumberConverter : JsonConverter
{
    /// <summary>
    /// Returning false makes Json.NET deserialize these types itself, so ReadJson is never reached.
    /// </summary>
    public override bool CanRead
    {
        get { return false; }
    }

    public override bool CanWrite
    {
        get { return true; }
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {

        // A value of any other type leaves d null and is written as null.
        double? d = value is double doubleValue ? doubleValue : value is float floatValue ? floatValue : null;

        if (d == null || double.IsNaN((double) d) || double.IsInfinity((double) d) || double.IsNegativeInfinity((double) d))
        {
            writer.WriteNull();

            return;
        }

        double v = value is float ? (float) value : (double) value;
        // Large whole values such as 1e300 pass this test, so the Int64 conversion below is only
        // used when the value fits in a long.
        if (v == Math.Truncate(v) && v >= long.MinValue && v < long.MaxValue)
        {
            // The strict upper bound is needed because long.MaxValue as a double rounds up to
            // 2^63, which Convert.ToInt64 rejects. For example, 3.0 is written as 3 rather than
            // 3.0.
            writer.WriteRawValue(JsonConvert.ToString(Convert.ToInt64(v)));
        }
        else
        {
            // Floats arrive widened to double, so 0.1f is written with its double digits rather
            // than as 0.1.
            writer.WriteRawValue(JsonConvert.ToString(v));
        }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(double) || objectType == typeof(float);
    }
}
