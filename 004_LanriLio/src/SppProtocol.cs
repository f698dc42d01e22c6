/*
 * Defines a protocol whose devices are identified by address and tracked in a shared dictionary
 * guarded by an async lock. ProtocolDevice builds a hardware identity JSON that holds the address
 * and protocol id, reports it as JSON, and handles only the 'pair' command, which it does by
 * sending raw bytes through the subclass's SendBytesAsync. SppProtocol sends 'enumerateDevices'
 * actions to a lookup in that dictionary, passes other actions to the base class, and listens for
 * platform device changes once configured. On each change it gives tracked devices the platform's
 * matching identities, or rebuilds the identities of erroring devices that have disappeared, and
 * pushes updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using LanriLio.Bridge.Protocols;
using LanriLio.Util;

abstract class ProtocolDevice : DeviceBase
{
    private int deviceState;

    /// <summary>
    /// Concrete devices implement this to put bytes on the link. The 'pair' command awaits it, so a
    /// failure here reaches the request.
    /// </summary>
    internal abstract Task SendBytesAsync(byte[] bytes);

    public String DeviceId { get; }

    public int State
    {
        get { return deviceState; }
        protected set { deviceState = value; }
    }

    /// <summary>
    /// The address doubles as DeviceId and as the key in SppProtocol.devices, so it must stay
    /// stable for the device's lifetime.
    /// </summary>
    public ProtocolDevice(SppProtocol proto, string address)
        : base(proto, true)
    {
        DeviceId = address;

        HwId = NewHwId();
        SignalRange = global::LanriLio.Bridge.DeviceRegistry.RegistryDevice.Range.Medium;
    }

    public override string ToString()
    {
        return string.Format("[GATT device: {0} {1}]", DeviceId, Name);
    }

    /// <summary>
    /// Produces { connection: {}, params: { address }, handle: { ble: ProtocolId } }. SppProtocol
    /// matches platform identities against this shape by params.address and handle.ble, and reads
    /// handle.error to detect a failed identity.
    /// </summary>
    private SortedJsonObject NewHwId()
    {
        JObject connection = new JObject();
        JObject _params = new JObject();
        JObject handle = new JObject();

        _params["address"] = new JValue(DeviceId);

        handle["ble"] = new JValue(Protocol.ProtocolId);

        return new SortedJsonObject()
        {
            ["connection"] = connection,
            ["params"] = _params,
            ["handle"] = handle
        };
    }

    public void RefreshHwIdentity()
    {
        HwId = NewHwId();
    }

    public JObject ToJson()
    {
        return new JObject()
        {
            { "hwId", HwId },
            { "protocolName", new JValue(Name)},
        };
    }

    protected async override Task<JToken> ProcessRequestAsync(ExecPanelProtocolCmdCommand request)
    {
        if (request.CmdName == "pair")
        {
            // The 'message' parameter must exist and convert to a byte array; if it does not, this
            // fails before anything is sent.
            byte[] bytes = request.CmdParams["message"].ToObject<byte[]>();
            await SendBytesAsync(bytes);
            return JValue.CreateUndefined();
        }
        else
        {
            throw new LanriLioException(new AuthenticationError("'" + request.CmdName + "' is not a valid action for ", false));
        }
    }
}


abstract class SppProtocol : ProtocolBase
{
    public sealed override string ProtocolId => LanriLio.Bridge.ProtocolIds.BluetoothSpp;

    public override string Version => "0.1.2";

    public override bool SupportsPairing => false;

    public override bool SupportsUnpairing => false;

    readonly Logger logger = Logger.GetInstance("Bridge_Platform_Droid_Protocol_Gatt", "Gatt_Protocol");

    /// <summary>
    /// Keyed by device address, the same string as ProtocolDevice.DeviceId. In this class it is
    /// only read while deviceLock is held.
    /// </summary>
    protected Dictionary<string, ProtocolDevice> devices = new Dictionary<string, ProtocolDevice>();
    /// <summary>
    /// An AsyncLock lets the holder await inside the critical section, which the change handler
    /// does while updating devices.
    /// </summary>
    protected Nito.AsyncEx.AsyncLock deviceLock = new Nito.AsyncEx.AsyncLock();

    public SppProtocol(ProtocolHost platform)
        : base(platform)
    { }

    #region Actions

    public sealed override Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action)
    {
        // Only enumeration is handled here. Every other action goes to the base class's
        // synchronous handler, wrapped in a completed task.
        if (action is EnumerateDevicesAction)
        {
            return ExecEnumerateDevAsync(action as EnumerateDevicesAction);
        }
        else
        {
            return Task.FromResult(base.ExecuteAction(action));
        }
    }

    private async Task<InvokeProtocolActionResponse> ExecEnumerateDevAsync(EnumerateDevicesAction action)
    {
        var JSONResp = action.CreateRequest();
        ProtocolDevice device;

        // The lock covers only the lookup; the device is converted to JSON after the lock is
        // released.
        using (await deviceLock.LockAsync())
        {
            if (!devices.TryGetValue(action.address, out device))
            {
                // An unknown address is reported in the response's Error instead of being thrown.
                JSONResp.Error = new ValidationError("Error at EnumerateDevicesAction: Unknow device at ", true);
                return JSONResp;
            }
        }

        JObject ret = new JObject();
        ret["device"] = device.ToJson();
        JSONResp.result = ret;

        return JSONResp;
    }

    #endregion
    #region Action creation        
    // Creates Action objects from client requests
    public sealed override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act)
    {
        // Only 'enumerateDevices' gets a specialised action that carries the target address. Every
        // other name becomes a plain targeted action, which ExecuteActionAsync passes to the base
        // class.
        switch (act.Action)
        {
            case "enumerateDevices":
                return new EnumerateDevicesAction(req, act);
            default:
                return new TargetedActionCommand(req, act);
        }
    }
    #endregion // Action creation

    #region Standard protocol machinery
    // Setup and breakdown
    protected override Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
    {
        // Removing the handler before adding it keeps a single subscription when the protocol is
        // configured more than once.
        DeviceKey.DevicesChanged -= Platform_DevicesChanged;
        DeviceKey.DevicesChanged += Platform_DevicesChanged;

        return Task.FromResult(new ConfigureProtocolResponse(cmd));
    }

    protected override Task UnconfigureAsyncLocked()
    {
        DeviceKey.DevicesChanged -= Platform_DevicesChanged;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The event raiser cannot await an async void handler or catch its exceptions, so the whole
    /// body is wrapped and errors are logged.
    /// </summary>
    private async void Platform_DevicesChanged(object sender, EventArgs e)
    {
        try
        {
            // Only platform identities whose handle.ble equals this protocol's id are considered.
            // The query is lazy and is evaluated again in each loop below.
            var available = GetProtocolDevices().Values.Where(IsCorrectHwId);

            using (await deviceLock.LockAsync())
            {
                foreach (var hwId in available)
                {
                    var entry = devices.FirstOrDefault(kvp => kvp.Key == (string)hwId["params"]["address"]);
                    // Skips addresses that are not tracked and devices whose current identity has
                    // an error. The remaining devices are reset and given the fresh platform
                    // identity.
                    if (entry.Equals(default(KeyValuePair<string, ProtocolDevice>)) || entry.Value.HwId["handle"]["error"] != null)
                    {
                        continue;
                    }

                    DeviceKey.ResetDevice(entry.Value);
                    entry.Value.HwId = hwId;
                    await UpdateDeviceAsync(entry.Value, true);
                }

                foreach (var device in devices)
                {
                    // Second pass: only devices whose identity has an error and whose address is
                    // missing from the platform list get a locally rebuilt identity.
                    if (device.Value.HwId["handle"]["error"] == null || available.Any(hwId => (string)hwId["params"]["address"] == device.Key))
                    {
                        continue;
                    }

                    DeviceKey.ResetDevice(device.Value);
                    device.Value.RefreshHwIdentity();
                    await UpdateDeviceAsync(device.Value, true);
                }
            }
        }
        catch (Exception ex)
        {
            logger.Error("Error while refreshing GATT devices: " + ex);
        }
    }


    #endregion

    #region Utilities               
    /// <summary>
    /// Succeeds only when the device's identity has no error and the platform lists an identity
    /// with the given address. The device is reset before its identity is replaced; when the method
    /// returns false, the device is left unchanged.
    /// </summary>
    protected bool TryAssignHwIdentity(string key, ProtocolDevice dev)
    {
        if (dev.HwId["handle"]["error"] == null)
        {
            foreach (var hwid in GetProtocolDevices().Values)
            {
                if ((string)hwid["params"]["address"] == key)
                {
                    DeviceKey.ResetDevice(dev);
                    dev.HwId = hwid;
                    return true;
                }
            }
        }

        return false;
    }

    private bool IsCorrectHwId(SortedJsonObject hwid)
    {
        return (string)hwid["handle"]["ble"] == ProtocolId;
    }

    #endregion
}


class TargetedAction : TargetedActionCommand
{
    private string command;

    public TargetedAction(InvokeProtocolActionCommand req, ActionCommandData act)
        : base(req, act)
    {
        Command = (string)act.Data["address"];
    }

    public string Command
    {
        get { return command; }
        private set { command = value; }
    }
}
