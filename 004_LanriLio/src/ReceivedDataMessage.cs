using System;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Bytes received from an SPP device, reported as a protocol update of the SPP protocol with the
/// bytes encoded as Base64 in the payload's data field, as ClientInfoEvent reports GATT values.
/// </summary>
sealed class ReceivedDataMessage : PanelProtocolUpdateEvent
{
    public ReceivedDataMessage(string src, byte[] payload)
        : base(src, LanriLio.Bridge.ProtocolIds.BluetoothSpp, new JObject
        {
            [Constants.Field_Data] = Convert.ToBase64String(payload)
        })
    { }
}
