using Newtonsoft.Json.Linq;

/// <summary>
/// A service a LAN device's browser found, sent on from the device: its full name, the address it
/// answers on and its TXT attributes (byte values as Base64).
/// </summary>
sealed class ServiceFoundMessage : PanelProtocolUpdateEvent
{
    public ServiceFoundMessage(string src, ServiceRecord record)
        : base(src, "serviceFound", new JObject
        {
            ["name"] = record.Host,
            [ResourceStrings.Lookup(21660)] = record.Endpoint?.ToString(),
            ["txt"] = ToJson(record.Txt)
        })
    { }

    static JObject ToJson(TxtAttributes txt)
    {
        var result = new JObject();
        foreach (var key in txt.Keys)
        {
            var value = txt.GetValue(key);
            result[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
        return result;
    }
}
