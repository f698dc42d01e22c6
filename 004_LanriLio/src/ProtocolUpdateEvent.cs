/*
 * Builds an event announcing a protocol change, sent with "server" and "forAll" as the base
 * arguments in place of a bridge id.
 */
using System;

internal class ProtocolUpdateEvent : Outgoing {
    public const String ProtocolUpdateEventName = "protocolUpdateEvent";
    ProtocolBase _protocol;

    public ProtocolUpdateEvent(ProtocolBase protocol) : base("server", "forAll") {
        _protocol = protocol;
    }

    public ProtocolBase protocol {
        get {
            return _protocol;
        }
        private set {
            _protocol = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        // Only the protocol id goes into the data object; the protocol's state is not serialized
        // here.
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        (res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject)["protocolId"] = _protocol.ProtocolId;

        return res;
    }
}
