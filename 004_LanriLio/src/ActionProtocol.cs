/*
 * Base for Bluetooth GATT protocols. CreateProtocolAction turns actions named GATTCA into
 * TargetedAction objects and any other action into a plain TargetedActionCommand.
 * ExecuteActionAsync then sends TargetedAction objects to the subclass's InvokeProtocolActionAsync
 * and every other command to the inherited ExecuteAction.
 */
using System;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols;

internal abstract class ActionProtocol : ProtocolBase
{
	/// <summary>
	/// Subclasses implement only this method, and it receives only the commands built from GATTCA
	/// actions.
	/// </summary>
	internal abstract Task<InvokeProtocolActionResponse> InvokeProtocolActionAsync(TargetedAction action);

	public ActionProtocol(ProtocolHost host) : base(host) { }

	#region Overrides of ProtocolBase

	/// <inheritdoc />
	public override string ProtocolId => LanriLio.Bridge.ProtocolIds.BluetoothGatt;

	/// <inheritdoc />
	public override string Version => "0.4";

	/// <inheritdoc />
	public override bool ShouldPeriodicallyScan => true;

	/// <summary>
	/// Pairing and unpairing are reported as unsupported for every subclass.
	/// </summary>
	public override bool SupportsPairing => false;
	public override bool SupportsUnpairing => false;

	/// <inheritdoc />
	public sealed override async Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action)
	{
		// Just a pass through to InvokeProtocolActionAsync
		var result = action is TargetedAction targeted
			? await this.InvokeProtocolActionAsync(targeted)
			: this.ExecuteAction(action);
		return result;
	}

	/// <inheritdoc />
	public sealed override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, LanriLio.Bridge.Protocols.ActionCommandData act)
	{
		switch (act.Action)
		{
			case "GATTCA":
				return new TargetedAction(req, act);
			default: return new TargetedActionCommand(req, act);
		}
	}

	#endregion
}
