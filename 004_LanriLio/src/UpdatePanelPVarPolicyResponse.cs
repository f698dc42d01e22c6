using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Reply to UpdatePanelPVarPolicyCommand, with no fields of its own.
/// </summary>
sealed class UpdatePanelPVarPolicyResponse : PanelResponseBase
{
	public const string ResponseName = "updateHwPanelPVarPolicyResponse";

	public UpdatePanelPVarPolicyResponse(string src, string dst)
		: base(src, dst, ResourceStrings.Lookup(6456))
	{ }

	/// <summary>
	/// Copies PanelId from the command being answered.
	/// </summary>
	public UpdatePanelPVarPolicyResponse(UpdatePanelPVarPolicyCommand request)
		: base(request)
	{ }

	public UpdatePanelPVarPolicyResponse(Message message)
	: base(message)
	{ }
}
