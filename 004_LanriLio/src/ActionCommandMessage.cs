using Newtonsoft.Json.Linq;
using LanriLio.Bridge.Protocols;

/// <summary>
/// An async-handled action that names a device by its hardware id (the action data's "HwId"
/// object, as HwIdAction reads it).
/// </summary>
internal class ActionCommandMessage : AsyncActionCommand
{
    public new SortedJsonObject Command { get; }

    public ActionCommandMessage(ActionHandler handler, InvokeProtocolActionCommand req, ActionCommandData act) : base(handler, req, act)
    {
        Command = new SortedJsonObject((JObject)act.Data["HwId"]);
    }
}
