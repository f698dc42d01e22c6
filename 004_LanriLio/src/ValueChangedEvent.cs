using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Tells a subscriber a soft panel variable's value (on subscribing and on each change): the
/// panel, the variable, its value and when it was set, in Unix milliseconds. It travels under the
/// router's type id for subscription updates.
/// </summary>
internal sealed class ValueChangedEvent : EventBase
{
	public string PanelId;

	public string PVarName;

	public JToken PVarValue;

	public JToken Value;

	public long Timestamp;

	public ValueChangedEvent(string src, string dst) : base(src, dst, ResourceStrings.Lookup(3752))
	{
	}

	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject data = (JObject)json[FIELD_DATA];
		data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = this.PanelId;
		data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path] = this.PVarName;
		data[Constants.Requests_SetHwPanelPVarCommand_Fields_Value] = this.PVarValue;
		data["ts"] = this.Timestamp;
		return json;
	}
}
