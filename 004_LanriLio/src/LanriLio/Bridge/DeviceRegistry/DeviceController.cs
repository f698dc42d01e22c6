/*
 * Defines the bridge's device-controller commands, their responses, and the events that announce
 * controller devices. Each command is built from an incoming message and reads its parameters from
 * the message data in its constructor. It names its response class through ResponseType, and each
 * response is built from its request. ProtocolControllerDevice is the shared device record: the
 * enable-report response serializes a list of them, and the added and removed events each
 * serialize one alongside protocol and controller IDs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio.Bridge.Protocols;
using LanriLio.Bridge.DeviceRegistry;

/// <summary>
/// Represents an abtract device controller command.
/// </summary>
abstract class CommandBase : Request2 {
    public CommandBase(LanriLio.Message command) : base(command) { }
}

/// <summary>
/// Represents a request to change device watch list used by device controller.
/// </summary>
sealed class UpdateDeviceWatchListCommand : CommandBase {
    public const string CommandName = "updateDeviceWatchListCommand";

    /// <summary>
    /// Ties this command to its response class; every command here overrides ResponseType the same
    /// way with its own response type.
    /// </summary>
    protected override System.Type ResponseType { get => typeof(UpdateDeviceWatchListResponse); }

    public UpdateDeviceWatchListCommand(LanriLio.Message command)
        : base(command) {
        var serializer = new JsonSerializer();
        serializer.Converters.Add(new AxJsonConverter());
        // The watch list is read with a dedicated serializer carrying AxJsonConverter, so its
        // values are converted through that converter into SortedJsonObject entries keyed by
        // string; if the field is absent there is no token to call ToObject on and construction
        // fails.
        WatchDevices = command.Data[FIELD_WATCH_DEVICES].ToObject<Dictionary<string, SortedJsonObject>>(serializer);
        // The bool cast fails when the field is missing or null, so this flag must be present in
        // every watch-list message.
        IsBridgeDeviceControllerDevice = (bool)command.Data[FIELD_IS_BRIDGE_CONTROLLER_DEVICE];
    }

    public Dictionary<string, SortedJsonObject> WatchDevices { get; private set; }
    public bool IsBridgeDeviceControllerDevice { get; private set; }
}

/// <summary>
/// Respresents a respons to <see cref="UpdateDeviceWatchListCommand"/> command.
/// </summary>
sealed class UpdateDeviceWatchListResponse : Response2 {
    public const string ResponseName = "updateDeviceWatchListResponse";

    public UpdateDeviceWatchListResponse(UpdateDeviceWatchListCommand request)
        : base(request) { }
}

/// <summary>
/// Represents a request to stop device discovery for certain discovery id.
/// </summary>
sealed class SilenceDeviceDiscoveryCommand : CommandBase {
    public const string CommandName = "silenceDeviceDiscoveryCommand";

    protected override System.Type ResponseType { get => typeof(SilenceDeviceDiscoveryResponse); }

    public SilenceDeviceDiscoveryCommand(LanriLio.Message command)
        : base(command) {
        // A missing discovery ID becomes null through the string cast, while a missing or null
        // silence flag makes the bool cast fail.
        DiscoveryId = (string)command.Data[FIELD_DISCOVERY_ID];
        Silence = (bool)command.Data[FIELD_SILENCE];
    }

    public string DiscoveryId { get; private set; }
    public bool Silence { get; private set; }
}

/// <summary>
/// Represents a response to <see cref="SilenceDeviceDiscoveryCommand"/> command.
/// </summary>
sealed class SilenceDeviceDiscoveryResponse : Response2 {
    public const string ResponseName = "silenceDeviceDiscoveryResponse";

    public SilenceDeviceDiscoveryResponse(SilenceDeviceDiscoveryCommand request)
        : base(request) { }
}

/// <summary>
/// Represents a request to enable reporting about devices found directly by a device controller.
/// </summary>
class EnableReportControllerDevicesCommand : CommandBase {
    public const string CommandName = "enableReportControllerDevicesCommand";

    protected override System.Type ResponseType { get => typeof(EnableReportControllerDevicesResponse); }

    public EnableReportControllerDevicesCommand(LanriLio.Message command)
        : base(command) {
        // All three values are read with string casts, so any of them absent from the message data
        // is stored as null rather than failing.
        this.DiscoveryIdHash = (string)command.Data[FIELD_DISCOVERY_ID];
        this.ProtocolType = (string)command.Data[FIELD_PROTOCOL_TYPE];
        this.ProtocolState = (string)command.Data[FIELD_PROTOCOL_STATE];
    }

    private string _DiscoveryIdHash;
    public string DiscoveryIdHash
    {
        get => _DiscoveryIdHash;
        private set { _DiscoveryIdHash = value; }
    }

    private string _ProtocolType;
    public string ProtocolType
    {
        get => _ProtocolType;
        private set { _ProtocolType = value; }
    }

    private string _ProtocolState;
    public string ProtocolState
    { 
        get => _ProtocolState;
        private set { _ProtocolState = value; }
    }
}

sealed class EnableReportControllerDevicesResponse : Response2 {
    public const string ResponseName = "enableReportControllerDevicesResponse";

    public EnableReportControllerDevicesResponse(EnableReportControllerDevicesCommand request)
        : base(request) { }

    /// <summary>
    /// Left null unless the handler fills it; when null, the devices key is omitted from the
    /// response.
    /// </summary>
    public IEnumerable<ProtocolControllerDevice> Devices = null;

    /// <summary>
    /// Because of NullValueHandling.Ignore, null members of each device, such as an unset address
    /// or attrs, are dropped from the devices array instead of appearing as JSON nulls.
    /// </summary>
    protected override JObject ToJson() {
        var json = new JsonSerializer {
            NullValueHandling = NullValueHandling.Ignore
        };
        json.Converters.Add(new AxJsonConverter());

        var jsonObject = base.ToJson();
        var data = jsonObject[FIELD_DATA] as JObject;
        if (Devices != null) {
            data["devices"] = JArray.FromObject(Devices, json);
        }
        return jsonObject;
    }
}

/// <summary>
/// Represents a request to hault devices reporting for this device controller.
/// </summary>
class DisableReportControllerDevicesCommand : CommandBase {
    public const string CommandName = "disableReportControllerDevicesCommand";

    protected override System.Type ResponseType { get => typeof(DisableReportControllerDevicesResponse); }

    /// <summary>
    /// This command carries no parameters of its own; only what the base class reads from the
    /// message is used.
    /// </summary>
    public DisableReportControllerDevicesCommand(LanriLio.Message command)
        : base(command) {
    }
}

sealed class DisableReportControllerDevicesResponse : Response2 {
    public const string ResponseName = "disableReportControllerDevicesResponse";

    public DisableReportControllerDevicesResponse(DisableReportControllerDevicesCommand request)
        : base(request) { }
}


namespace LanriLio.Bridge.DeviceRegistry
{
    /// <summary>
    /// Describes one device found by a protocol controller; the JsonProperty names fix the keys
    /// used in the enable-report response and in the added and removed events.
    /// </summary>
    sealed class ProtocolControllerDevice {
        [JsonProperty("discoveryId")]
        public string DiscoveryId { get; private set; }
        [JsonProperty("hwId")]
        public SortedJsonObject HwId { get; private set; }
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("address")]
        public string Address;
        [JsonProperty("attrs")]
        public JObject Attrs;

        public ProtocolControllerDevice(SortedJsonObject hwId, string name, string address = null, JObject attrs = null) {
            HwId = hwId;
            // DiscoveryId is derived from the hardware ID only here; both have private setters so
            // they stay consistent, while Name, Address and Attrs are public fields that can
            // change later without affecting the ID.
            DiscoveryId = BridgeDiscoveryService.SerializeRequest(hwId);
            Name = name;
            Address = address;
            Attrs = attrs;
        }
    }
}


/// <summary>
/// Announces a device added to a protocol controller; the protocol ID and device are always
/// written, and the controller ID only when it is set.
/// </summary>
class ControllerDeviceAddedEvent : Outgoing {
    public const string EventName = "controllerDeviceAddedEvent";
    public ProtocolControllerDevice Device;

    private string _ProtocolId;
    public string ProtocolId { 
        get => _ProtocolId;
        private set { _ProtocolId = value; }
    }

    private string _DeviceControllerId;
    public string DeviceControllerId { 
        get => _DeviceControllerId;
        private set { _DeviceControllerId = value; }
    }

    public ControllerDeviceAddedEvent(string bridgeId, string protocolId, ProtocolControllerDevice device, string deviceControllerId)
        : base(bridgeId, EventName) {
        this.ProtocolId = protocolId;
        this.Device = device;
        this.DeviceControllerId = deviceControllerId;
    }

    protected override JObject ToJson() {
        var serializer = new JsonSerializer() {
            NullValueHandling = NullValueHandling.Ignore
        };
        serializer.Converters.Add(new AxJsonConverter());

        var json = base.ToJson();
        var data = json[FIELD_DATA] as JObject;

        // protocolId is always written, as a JSON null if no protocol ID was given, unlike
        // deviceControllerId, which is omitted when null.
        data[FIELD_PROTOCOL_ID] = new JValue(this.ProtocolId);
        // The device is serialized with the same null-dropping serializer and AxJsonConverter as
        // the enable-report response, so an unset address or attrs does not appear.
        data["device"] = JObject.FromObject(this.Device, serializer);
        if (this.DeviceControllerId != null) {
            data["deviceControllerId"] = new JValue(this.DeviceControllerId);
        }
        return json;
    }
}


/// <summary>
/// Builds the same payload as ControllerDeviceAddedEvent, differing only in the event name; the two
/// ToJson methods are separate copies, so a change to one does not reach the other.
/// </summary>
class ControllerDeviceRemovedEvent : Outgoing {
    public const string EventName = "controllerDeviceRemovedEvent";
    public ProtocolControllerDevice Device;

    private string _ProtocolId;
    public string ProtocolId { 
        get => _ProtocolId;
        private set { _ProtocolId = value; }
    }

    private string _DeviceControllerId;
    public string DeviceControllerId { 
        get => _DeviceControllerId;
        private set { _DeviceControllerId = value; }
    }

    public ControllerDeviceRemovedEvent(string bridgeId, string protocolId, ProtocolControllerDevice device, string deviceControllerId)
        : base(bridgeId, EventName) {
        this.ProtocolId = protocolId;
        this.Device = device;
        this.DeviceControllerId = deviceControllerId;
    }

    protected override JObject ToJson() {
        var serializer = new JsonSerializer() {
            NullValueHandling = NullValueHandling.Ignore
        };
        serializer.Converters.Add(new AxJsonConverter());

        var json = base.ToJson();
        var data = json[FIELD_DATA] as JObject;

        data[FIELD_PROTOCOL_ID] = new JValue(this.ProtocolId);
        data["device"] = JObject.FromObject(this.Device, serializer);
        if (this.DeviceControllerId != null) {
            data["deviceControllerId"] = new JValue(this.DeviceControllerId);
        }
        return json;
    }
}
