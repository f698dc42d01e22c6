/*
 * Shutdown kinds that Json.NET writes as their camelCase EnumMember labels, such as "softReset".
 * Numbers follow declaration order, from Exit at 0 to Crash at 5.
 */
using System.Runtime.Serialization;

namespace LanriLio
{
  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  public enum ShutdownType
  {
    [EnumMember(Value = "exit")]
    Exit,
    [EnumMember(Value = "exitAll")]
    ExitAll,
    [EnumMember(Value = "softReset")]
    SoftReset,
    [EnumMember(Value = "hardReset")]
    HardReset,
    [EnumMember(Value = "halt")]
    Halt,
    [EnumMember(Value = "crash")]
    Crash
  }
}
