using LanriLio.Bridge.Protocols;

/// <summary>
/// An async-handled action that names a device by its id (the action data's "deviceId").
/// </summary>
internal class DeviceIdActionCommand : AsyncActionCommand
{
    public new string Command { get; }

    public DeviceIdActionCommand(ActionHandler handler, InvokeProtocolActionCommand req, ActionCommandData act) : base(handler, req, act)
    {
        Command = (string)act.Data["deviceId"];
    }

    /// <summary>
    /// The empty response for the handler to fill (the handler itself runs through AsyncActionCommand).
    /// </summary>
    public new InvokeProtocolActionResponse CreateRequest() => ((TargetedActionCommand)this).CreateRequest();
}
