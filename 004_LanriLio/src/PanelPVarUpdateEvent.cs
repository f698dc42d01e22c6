using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reports a new value of one panel variable, using the field keys of SetPanelPVarCommand.
/// </summary>
class PanelPVarUpdateEvent : PanelEventBase
{
    public const string EventName = "hwPanelPVarUpdateEvent";

    public string PanelId;
    public string PVarName;
    public JToken PVarValue;

    public PanelPVarUpdateEvent(string src)
        : base(src, ResourceStrings.Lookup(6805))
    { }

    public PanelPVarUpdateEvent(Message message)
        : base(message)
    {
        // Missing fields give nulls. A present but non-string id or name makes the cast throw.
        PanelId = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane];
        PVarName = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path];
        PVarValue = message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Value];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        var data = (JObject)message[Constants.Field_Data];

        // The source field is rewritten here, the same value the base class just set.
        data[Constants.Field_Src] = IsFrozen;
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = PanelId;
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path] = PVarName;
        data[Constants.Requests_SetHwPanelPVarCommand_Fields_Value] = PVarValue;

        return message;
    }
}
