/*
 * Defines the command that unpairs one device and its response. The command reads protocolId as a
 * string and reads hwId as a SortedJsonObject through a serializer carrying AxJsonConverter. The
 * response adds nothing to the base response.
 */
using System;

using LanriLio;

internal sealed class UnpairDeviceCommand : ProtocolMessageBase {
    public const String UnpairDeviceCommandName = "unpairDeviceCommand";
    String _protocolId;
    SortedJsonObject _hwId;
    protected override Type ResponseType { get { return typeof(UnpairDeviceResponse); } }

    public UnpairDeviceCommand(Message msg) : base(msg) {
        _protocolId = (String)msg.Data["protocolId"];
        Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
        serializer.Converters.Add(new AxJsonConverter());
        // hwId has no presence check here, unlike in EnableDeviceCommand. The message must contain
        // it, because a missing key gives a null token and calling ToObject on it fails.
        _hwId = (SortedJsonObject)msg.Data["hwId"].ToObject(
            typeof(SortedJsonObject), serializer
        );
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    public SortedJsonObject hwId {
        get {
            return _hwId;
        }
        private set {
            _hwId = value;
        }
    }
}

internal class UnpairDeviceResponse : Response2 {
    public const String UnpairDeviceResponseName = "unpairDeviceResponse";

    public UnpairDeviceResponse(UnpairDeviceCommand request) : base(request) { }
}
