/*
 * Three configuration enums that Json.NET reads and writes as the lowercase or camelCase labels in
 * EnumMember, such as "alwaysOn".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace LanriLio
{
  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum PowerPolicy
  {
    [EnumMember(Value = "auto")]
    Auto,
    
    [EnumMember(Value = "alwaysOn")]
    AlwaysOn
  }

  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum DeviceRangeReporting
  {
    /// <summary>
    /// None is 0, so a field that is never assigned reads as none.
    /// </summary>
    [EnumMember(Value = "none")]
    None,
    
    [EnumMember(Value = "known")]
    Known,
    
    [EnumMember(Value = "all")]
    All,
  }

  [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
  internal enum ModeProfileId
  {
    /// <summary>
    /// Standby is 0, so an unassigned ModeProfileId field defaults to standby.
    /// </summary>
    [EnumMember(Value = "standby")]
    Standby,
    
    [EnumMember(Value = "passive")]
    Passive,
    
    [EnumMember(Value = "active")]
    Active,
  }
}
