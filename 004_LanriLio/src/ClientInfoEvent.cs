using System;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// A protocol update event whose payload carries both string and raw forms of the two identities,
/// plus the payload bytes encoded as Base64.
/// </summary>
sealed class ClientInfoEvent : PanelProtocolUpdateEvent
{
    /// <summary>
    /// The cast of descriptors and of descriptors.Instance to ServiceIdentity throws if either
    /// object is of another type.
    /// </summary>
    public ClientInfoEvent(string src, DescriptorSet descriptors, byte[] payload)
        : base(src, ResourceStrings.Lookup(6340), new JObject
        {
            [ResourceStrings.Lookup(6384)] = ((ServiceIdentity)descriptors.Service).Instance.ToString(),
            [ResourceStrings.Lookup(6392)] = ((ServiceIdentity)descriptors.Service).Instance,
            [ResourceStrings.Lookup(6376)] = ((ServiceIdentity)descriptors).Instance.ToString(),
            [ResourceStrings.Lookup(6381)] = ((ServiceIdentity)descriptors).Instance,
            [Constants.Field_Data] = Convert.ToBase64String(payload)
        })
    { }
}
