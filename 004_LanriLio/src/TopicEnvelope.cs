using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// A device status sent to one device: the status object with the panel, variable and topic path
/// it is published under and its time (Value, Unix milliseconds). It travels under the router's
/// type id for device status.
/// </summary>
internal sealed class TopicEnvelope : EventBase
{
	public string PanelId;

	public string PVarName;

	public JObject Status;

	public JArray Topic;

	public JToken Value;

	public TopicEnvelope(string src, string dst) : base(src, dst, ResourceStrings.Lookup(3782))
	{
	}

	protected override JObject ToJson()
	{
		JObject json = base.ToJson();
		JObject data = (JObject)json[FIELD_DATA];
		data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = this.PanelId;
		data[Constants.Requests_SetHwPanelPVarCommand_Fields_Path] = this.PVarName;
		data["status"] = this.Status;
		data["topic"] = this.Topic;
		data["ts"] = this.Value;
		return json;
	}
}
