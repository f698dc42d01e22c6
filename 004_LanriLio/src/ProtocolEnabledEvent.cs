/*
 * Builds the outgoing event that reports a protocol as enabled together with its state, passing
 * "direct" as the base's second argument where the disabled event passes "all".
 */
using System;

internal class ProtocolEnabledEvent : Outgoing {
    public const String ProtocolEnabledEventName = "protocolEnabledEvent";
    String _protocolId;
    ProtocolState _info;

    public ProtocolEnabledEvent(String bridgeId, String protocolId, ProtocolState protocolInfo) : base(bridgeId, "direct") {
        _protocolId = protocolId;
        _info = protocolInfo;
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    public ProtocolState info {
        get {
            return _info;
        }
        private set {
            _info = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        Newtonsoft.Json.Linq.JObject args = res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject;
        args["protocolId"] = new Newtonsoft.Json.Linq.JValue(_protocolId);
        // info is serialized without a null check, so the event needs a ProtocolState at
        // construction.
        args["info"] = _info.ToJson();

        return res;
    }
}
