/*
 * Three access modes, each tagged with a short EnumMember string label.
 */
using System.Runtime.Serialization;

internal enum AccessMode
{
  [EnumMember(Value = "r")]
  Read,

  [EnumMember(Value = "rw")]
  ReadWrite,

  [EnumMember(Value = "w")]
  Write,
}
