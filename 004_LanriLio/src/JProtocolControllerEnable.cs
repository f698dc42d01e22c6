/*
 * Defines requests that enable or disable a single device, plus their empty responses.
 * DeviceCommandBase reads the device's hwId from the message data as a string. EnableDeviceCommand
 * also reads optional info and protocolId, and it re-reads hwId as a SortedJsonObject, hiding the
 * base string property with its own. Code that holds the command as DeviceCommandBase therefore
 * sees the text form, while code that holds EnableDeviceCommand sees the structured form.
 */
using System;

using LanriLio;

internal abstract class DeviceCommandBase : ProtocolMessageBase {
    String _hwId;

    public DeviceCommandBase(Message msg) : base(msg) {
        Newtonsoft.Json.Linq.JToken hwIdToken = msg.Data["hwId"];
        // An object hwId such as { "b": 1, "a": 2 } is kept as its compact JSON text {"b":1,"a":2}
        // with the whitespace removed. Any other token goes through the string conversion, and a
        // missing key yields null.
        _hwId = hwIdToken is Newtonsoft.Json.Linq.JObject
            ? hwIdToken.ToString(Newtonsoft.Json.Formatting.None)
            : (String)hwIdToken;
    }

    public String hwId {
        get {
            return _hwId;
        }
        private set {
            _hwId = value;
        }
    }
}

internal sealed class EnableDeviceCommand : DeviceCommandBase {
    public const String EnableDeviceCommandName = "enableDeviceCommand";
    Newtonsoft.Json.Linq.JObject _info;
    String _protocolId;
    SortedJsonObject _hwId;
    protected override Type ResponseType { get { return typeof(EnableDeviceResponse); } }

    public EnableDeviceCommand(Message msg) : base(msg) {
        if (msg.Data["info"] != null)
        {
            _info = (Newtonsoft.Json.Linq.JObject)msg.Data["info"];
        }
        if (msg.Data["protocolId"] != null)
        {
            _protocolId = (String)msg.Data["protocolId"];
        }
        // Reads hwId again as a structured object; the base constructor keeps an object hwId
        // as its JSON text.
        if (msg.Data["hwId"] != null)
        {
            Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
            // The converter is attached to a fresh serializer that is used only for this ToObject
            // call; a default serializer would not include it.
            serializer.Converters.Add(new AxJsonConverter());
            _hwId = (SortedJsonObject)msg.Data["hwId"].ToObject(
                typeof(SortedJsonObject), serializer
            );
        }
    }

    public Newtonsoft.Json.Linq.JObject info {
        get {
            return _info;
        }
        private set {
            _info = value;
        }
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    /// <summary>
    /// Hides the string hwId of DeviceCommandBase; it stays null when the message had no hwId.
    /// </summary>
    public new SortedJsonObject hwId {
        get {
            return _hwId;
        }
        private set {
            _hwId = value;
        }
    }
}

internal sealed class EnableDeviceResponse : Response2 {
    public const String EnableDeviceResponseName = "enableDeviceResponse";

    public EnableDeviceResponse(EnableDeviceCommand request) : base(request) { }
}

internal sealed class DisableDeviceCommand : DeviceCommandBase {
    public const String DisableDeviceCommandName = "disableDeviceCommand";
    protected override Type ResponseType { get { return typeof(DisableDeviceResponse); } }

    public DisableDeviceCommand(Message msg) : base(msg) { }
}

internal sealed class DisableDeviceResponse : Response2 {
    public const String DisableDeviceResponseName = "disableDeviceResponse";

    public DisableDeviceResponse(DisableDeviceCommand request) : base(request) { }
}
