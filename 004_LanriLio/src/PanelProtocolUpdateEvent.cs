using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Carries a protocol name and an optional payload, nested under their own data field.
/// </summary>
class PanelProtocolUpdateEvent : PanelEventBase
{
    public const string EventName = "hwPanelProtocolUpdateEvent";

    public string ProtocolName;
    public JToken Payload;

    public PanelProtocolUpdateEvent(string src, string protocolName, JToken update = null)
        : base(src, ResourceStrings.Lookup(6796))
    {
        ProtocolName = protocolName;
        Payload = update;
    }

    public PanelProtocolUpdateEvent(Message message)
        : base(message)
    {
        // This requires the nested object. Its payload must itself be an object, otherwise the
        // cast throws. A missing payload gives null.
        var data = (JObject)message.Data[Constants.Responses_HwPanelProtocolUpdateEvent_Fields_Data];
        ProtocolName = (string)data[Constants.Responses_HwPanelProtocolUpdateEvent_Fields_ProtocolName];
        Payload = (JObject)data[Constants.Field_Data];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        var updateField = new JObject
        {
            [Constants.Responses_HwPanelProtocolUpdateEvent_Fields_ProtocolName] = ProtocolName
        };
        // A null payload is left out entirely rather than written as JSON null.
        if (Payload != null)
            updateField[Constants.Field_Data] = Payload;

        data[Constants.Responses_HwPanelProtocolUpdateEvent_Fields_Data] = updateField;

        return message;
    }
}
