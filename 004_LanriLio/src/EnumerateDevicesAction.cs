using LanriLio.Bridge.Protocols;

/// <summary>
/// The "enumerateDevices" action of a Bluetooth SPP protocol: asks for the device at one address.
/// </summary>
internal class EnumerateDevicesAction : TargetedActionCommand
{
    public readonly string address;

    public EnumerateDevicesAction(InvokeProtocolActionCommand req, ActionCommandData act)
        : base(req, act)
    {
        address = (string)act.Data["address"];
    }
}
