/*
 * Newtonsoft.Json converters. A read-only base loads an object token into a JObject and passes it
 * to a subclass factory, and one subclass builds SortedJsonObject from it. A write-only converter
 * emits byte arrays as JSON number arrays.
 */
#nullable enable
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

abstract class JObjectConverterBase<T> : JsonConverter {
  protected abstract T Create(Type objectType, JObject jObject);

  public override bool CanConvert (Type objectType) => typeof(T).IsAssignableFrom(objectType);

  public override bool CanWrite  => false;
  public override bool CanRead => true;
  
  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

  public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer) {
    // A JSON null yields null without reaching Create.
    if (reader.TokenType == JsonToken.Null)
      return null!;

    return Create(objectType, JObject.Load(reader));
  }
}

class AxJsonConverter : JObjectConverterBase<SortedJsonObject> {
  protected override SortedJsonObject Create (Type objectType, JObject jObject) => new SortedJsonObject(jObject);

  /// <summary>
  /// Narrows the base's assignability check to this exact type, so derived types are not claimed.
  /// </summary>
  public override bool CanConvert (Type objectType) => objectType==typeof(SortedJsonObject);
}

class ByteArrayJsonConverter : JsonConverter {
  public override bool CanConvert (Type objectType) => objectType == typeof(byte[]);

  public override bool CanRead  => false;
  public override bool CanWrite => true;

  public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer) {
    switch (value) {
      case null:
        writer.WriteNull();
        return;
      default: {
        var tmp = (byte[])value;
        writer.WriteStartArray();
        // Each byte is written as an integer, so {1, 255} becomes [1,255].
        for (var i=0; i<tmp.Length; i++) writer.WriteValue(tmp[i]);
        writer.WriteEndArray();
        return;
      }
    }
  }
    
  public override object ReadJson (JsonReader reader, Type? objectType, object? existingValue, JsonSerializer serializer) {
    throw new NotSupportedException();
  }
}
