using Newtonsoft.Json;
using System;

/// <summary>
/// Serializes any Attribute as its ToString text in upper case. It is write-only, so reading such a
/// value back through this converter is not supported.
/// </summary>
class UpperCaseJsonConverter : JsonConverter
{
    public static readonly UpperCaseJsonConverter Instance = new UpperCaseJsonConverter();

    public override bool CanRead => false;

    public override bool CanWrite => true;

    public override bool CanConvert(Type objectType)
    {
        return objectType.IsSubclassOf(typeof(Attribute))
            || objectType == typeof(Attribute);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A null value is written as JSON null, because the null-conditional skips both ToString
        // and ToUpper.
        writer.WriteValue(value?.ToString().ToUpper());
    }
}
