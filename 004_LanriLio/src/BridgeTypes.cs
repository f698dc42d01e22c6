/*
 * Defines a five-level priority, which Json.NET writes as the numbers 0 to 4, and an activity
 * state that it writes as lowercase strings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

internal enum Priority
{
  Lowest,
  Low,
  Normal,
  High,
  Highest,
}

[JsonConverter(typeof(StringEnumConverter))]
internal enum ActivityState
{
  [EnumMember(Value = "inactive")]
  Inactive,

  [EnumMember(Value = "configured")]
  Configured,

  [EnumMember(Value = "active")]
  Active,
}
