/*
 * Device categories that Json.NET writes as their EnumMember labels, spaces included, such as
 * "Climate Control".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

[JsonConverter(typeof(StringEnumConverter))]
enum DeviceCategory
{
  [EnumMember(Value = "Cameras")]
  Cameras,

  [EnumMember(Value = "Climate Control")]
  ClimateControl,

  [EnumMember(Value = "DIY")]
  DIY,

  [EnumMember(Value = "Lighting")]
  Lighting,
  
  [EnumMember(Value = "Locks")]
  Locks,
  
  [EnumMember(Value = "Health and Fitness")]
  HealthFitness,

  [EnumMember(Value = "Media Players")]
  MediaPlayers,

  /// <summary>
  /// Numeric values follow declaration order, so Others is 7. Inserting a member shifts the numbers
  /// of every member after it, but the JSON labels stay the same.
  /// </summary>
  [EnumMember(Value = "Others")]
  Others,

  [EnumMember(Value = "Remote Controls")]
  RemoteControls,

  [EnumMember(Value = "Robots")]
  Robots,

  [EnumMember(Value = "Sensors")]
  Sensors,

  [EnumMember(Value = "Switches")]
  Switches,

  [EnumMember(Value = "Toys")]
  Toys
}
