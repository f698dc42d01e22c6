/*
 * Abstract base for Hue lights and sensors registered as devices. The constructor validates the
 * bridge's GenericDevice and derives a hardware-id JSON and a controller record from it.
 * DeviceFactory picks the concrete subclass. Enabling and disabling go through
 * HueProtocol.UpdateDeviceAsync with true or false.
 */
using System;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols.Hue.Lib.Model;

internal abstract class HueDevice : DeviceBase
{
    private GenericDevice _Device;
    private ProtocolControllerDevice _Controller;

    /// <summary>
    /// Kept for subclasses; this class itself only stores it.
    /// </summary>
    protected BridgeClient Bridge;

    public string Name { get; private set; }

    public string Manufacturer { get; private set; }

    public string ModelId { get; private set; }

    public GenericDevice Device
    {
        get { return _Device; }
        set { this._Device = value; }
    }

    public override ProtocolControllerDevice ControllerDevice
    {
        get { return _Controller; }
    }

    public HueDevice(HueProtocol protocol, BridgeClient bridge, GenericDevice device) :
        base(protocol, true)
    {
        Bridge = bridge;

        SignalRange = RegistryDevice.Range.Medium;

        Device = device;

        // ModelId and UniqueId feed the hardware id and the controller, so a device lacking either
        // is rejected before any of them are built.
        if (String.IsNullOrEmpty(Device.ModelId) ||
            String.IsNullOrEmpty(Device.UniqueId))
        {
            throw new ArgumentException(
                $"Unsupported configuration for {Device.Name}: no Model or Mac on Hue Device. "
                + "Hue App should allow for input of these give appropriate serial number, "
                + "but is stated to be "
                + "[undocumented](https://developers.meethue.com/forum/t/whats-the-non-emulated-modelid/4509/2). "
                + "You need the identifiers from /Lights/<id> or equivalent.");
        }

        // HwId must be set before the controller is created, because the controller takes it as
        // its first argument.
        HwId = BuildDeviceJson(protocol, Device);

        Name = Device.Name;
        Manufacturer = Device.ManufacturerName;
        ModelId = Device.ModelId;

        _Controller = new ProtocolControllerDevice(
            HwId, Device.Name, Device.UniqueId, null);
    }

    /// <summary>
    /// Only Light and Sensor are mapped; any other GenericDevice subtype throws.
    /// </summary>
    public static class DeviceFactory
    {
        public static HueDevice Create(HueProtocol protocol, BridgeClient bridge, GenericDevice device)
        {
            if (device is Light) return new LightDevice(protocol, bridge, device);
            if (device is Sensor) return new SensorDevice(protocol, bridge, device);
            throw new ArgumentException("Only Lights and Sensors are implemented for now.");
        }
    }

    public override String ToString()
    {
        return Name + " (id=" + Device.UniqueId + ")";
    }

    /// <summary>
    /// A Light gets Bridge.StateKey "state" and any other device "reading". Type is device.Type
    /// lower-cased, so "Extended color light" becomes "extended color light".
    /// </summary>
    public static SortedJsonObject BuildDeviceJson(ProtocolBase protocol, GenericDevice device)
    {
        return new SortedJsonObject()
        {
            ["Bridge"] = new JObject()
            {
                ["Id"] = protocol.ProtocolId,
                ["Type"] = device.Type.ToLower(),
                // Lights have state, whereas sensors have readings.
                ["StateKey"] = ((device is Light) ? "state" : "reading"),
            },
            ["Product"] = new JObject()
            {
                ["Id"] = device.ModelId,
                ["Manufacturer"] = device.ManufacturerName,
            },
            ["Device"] = new JObject()
            {
                ["Serial"] = device.UniqueId,
            }
        };
    }

    #region Access to Hue API

    protected override Task EnableAsync()
    {
        // The cast assumes Protocol is the HueProtocol given to the constructor; true enables the
        // device.
        return (Protocol as HueProtocol).UpdateDeviceAsync(this, true);
    }

    protected override Task DisableAsync()
    {
        // Same call with false to disable.
        return (Protocol as HueProtocol).UpdateDeviceAsync(this, false);
    }

    #endregion
}
