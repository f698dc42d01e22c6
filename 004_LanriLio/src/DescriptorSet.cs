/*
 * Groups Descriptor entries under a service identity with a GattService and Capabilities; in
 * opt-in mode only Descriptors and Capabilities reach JSON, as descriptors and properties.
 * FormatKey finds one descriptor by uuid and instance number, and Describe builds a report
 * embedding each descriptor's own Describe text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
class DescriptorSet : ServiceIdentity
{
    public static readonly Guid FirstKindId = new Guid(ResourceStrings.Lookup(37539));
    public static readonly Guid SecondKindId = new Guid(ResourceStrings.Lookup(37572));
    public static readonly Guid ThirdKindId = new Guid(ResourceStrings.Lookup(37609));
    public static readonly Guid FourthKindId = new Guid(ResourceStrings.Lookup(37426));
    public static readonly Guid FifthKindId = new Guid(ResourceStrings.Lookup(37463));
    public static readonly Guid SixthKindId = new Guid(ResourceStrings.Lookup(37496));
    public static readonly Guid SeventhKindId = new Guid(ResourceStrings.Lookup(37789));

    public GattService Service { get; set; }

    [JsonProperty(PropertyName = "descriptors")]
    public IReadOnlyList<Descriptor> Descriptors { get; set; }

    [JsonProperty(PropertyName = "properties")]
    public Capabilities Capabilities { get; set; }

    public DescriptorSet(Guid serviceUuid, int instanceId) : base(serviceUuid, instanceId)
    {
    }

    public Descriptor FormatKey(Guid uuid, int instanceId)
    {
        // Both uuid and instance must match, and the first match wins on duplicates; gives null
        // when none matches, while a null Descriptors list makes FirstOrDefault throw.
        return Descriptors.FirstOrDefault(c => ((ServiceIdentity)c).ServiceUuid == uuid && ((ServiceIdentity)c).Instance == instanceId);
    }

    public string Describe()
    {
        var sb = new StringBuilder();
        sb.AppendLine(string.Format(ResourceStrings.Lookup(37241), this));
        sb.AppendLine(string.Format(ResourceStrings.Lookup(37229), Service));
        sb.AppendLine(string.Format(ResourceStrings.Lookup(37535), Capabilities));
        sb.AppendLine(ResourceStrings.Lookup(37516));
        // A null or empty list gets one placeholder line and returns early, so the loop never sees
        // null.
        if (Descriptors == null || Descriptors.Count == 0)
        {
            sb.AppendLine(ResourceStrings.Lookup(37566));
            return sb.ToString();
        }

        foreach (var descriptor in Descriptors)
        {
            // Each descriptor's text already ends in a newline, so AppendLine leaves a blank line
            // between entries.
            sb.AppendLine(descriptor.Describe());
        }

        return sb.ToString();
    }
}
