/*
 * Defines a request for protocol information and its response. The command only reads protocolId
 * from the message data. The response carries a ProtocolStateMap, which it serializes under
 * protocolInfo as an object keyed by protocol id.
 */
using System;

using LanriLio;

internal sealed class GetProtocolInfoCommand : ProtocolMessageBase {
    public const String GetProtocolInfoCommandName = "getProtocolInfoCommand";
    String _protocolId;
    protected override Type ResponseType { get { return typeof(GetProtocolInfoResponse); } }

    public GetProtocolInfoCommand(Message msg) : base(msg) {
        _protocolId = (String)msg.Data["protocolId"];
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }
}

internal sealed class GetProtocolInfoResponse : Response2 {
    public const String GetProtocolInfoResponseName = "getProtocolInfoResponse";
    ProtocolStateMap _protocolInfo;

    public GetProtocolInfoResponse(GetProtocolInfoCommand request) : base(request) { }

    public ProtocolStateMap protocolInfo {
        get {
            return _protocolInfo;
        }
        set {
            _protocolInfo = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        // protocolInfo is used without a null check, so it has to be assigned before ToJson runs;
        // the result lands inside the base's FIELD_DATA object.
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        (res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject)["protocolInfo"] = _protocolInfo.ToJson();

        return res;
    }
}
