/*
 * A ServiceIdentity linked to a DescriptorSet through Characteristic, with two-byte version and
 * empty constants and an identifier Guid read from ResourceStrings; Describe renders a two-line
 * summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
class Descriptor : ServiceIdentity
{
    public static readonly IReadOnlyList<byte> VersionOneBytes = new byte[] {0x01, 0x00};
    public static readonly IReadOnlyList<byte> VersionTwoBytes = new byte[] { 0x02, 0x00 };
    public static readonly IReadOnlyList<byte> EmptyBytes = new byte[2];
    public static readonly Guid Identifier = new Guid(ResourceStrings.Lookup(37835));

    public DescriptorSet Characteristic { get; set; }

    public Descriptor(Guid serviceUuid, int instanceId) : base(serviceUuid, instanceId)
    {
    }

    public string Describe()
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Format(ResourceStrings.Lookup(37798), this));
        // The set is formatted through its ToString, not its Describe, so DescriptorSet.Describe
        // calling this method cannot recurse.
        sb.AppendLine(string.Format(ResourceStrings.Lookup(37846), Characteristic));
        return sb.ToString();
    }
}
