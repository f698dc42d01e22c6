using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Applies one policy to the listed variables of a panel.
/// </summary>
sealed class UpdatePanelPVarPolicyCommand : PanelCommandBase
{
	public const string CommandName = "updateHwPanelPVarPolicyCommand";

	public string HwPanelId;
	public string[] PVarNames;
	public HwPanelPVarPolicy Policy;

	protected override Type ResponseType { get; } = typeof(UpdatePanelPVarPolicyResponse);

	public UpdatePanelPVarPolicyCommand(string src, string dst)
		: base(src, dst, ResourceStrings.Lookup(6422))
	{

	}

	public UpdatePanelPVarPolicyCommand(Message message)
		: base(message)
	{
		HwPanelId = (string)message.Data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane];
		// A missing names field leaves PVarNames null.
		PVarNames = message.Data[Constants.Requests_RefreshHwPanelPVarsCommand_Fields_Membranes]?
			.ToObject<string[]>();
		// The policy field is required, since a missing one throws on ToObject. Null members are
		// skipped, so the policy defaults stay.
		Policy = message.Data[Constants.Requests_UpdateHwPanelPVarPolicyCommand_Fields_Policy]
			.ToObject<HwPanelPVarPolicy>(new JsonSerializer { NullValueHandling = NullValueHandling.Ignore });
	}

	protected override JObject ToJson()
	{
		var message = base.ToJson();
		var data = (JObject)message[Constants.Field_Data];

		if (HwPanelId != null)
			data[Constants.Requests_SetHwPanelPVarCommand_Fields_Membrane] = HwPanelId;
		if (PVarNames != null)
			data[Constants.Requests_RefreshHwPanelPVarsCommand_Fields_Membranes] = JArray.FromObject(PVarNames);
		// Policy must be set before serializing, because FromObject does not accept null.
		data[Constants.Requests_UpdateHwPanelPVarPolicyCommand_Fields_Policy] = JObject.FromObject(Policy);

		return message;
	}
}
