/*
 * Builds the outgoing event that reports a protocol as disabled, passing "all" as the base's
 * second argument. ToJson writes protocolId into the base's FIELD_DATA object. When an error was
 * supplied, it also adds a nested object holding the error's name and message.
 */
using System;

using LanriLio;

internal class ProtocolDisabledEvent : Outgoing {
    public const String ProtocolDisabledEventName = "protocolDisabledEvent";
    String _protocolId;
    LanriLioError _error;

    /// <summary>
    /// error defaults to null, so a plain disable produces no error key.
    /// </summary>
    public ProtocolDisabledEvent(String bridgeId, String protocolId, LanriLioError error = null) : base(bridgeId, "all") {
        _protocolId = protocolId;
        _error = error;
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    public LanriLioError error {
        get {
            return _error;
        }
        private set {
            _error = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        Newtonsoft.Json.Linq.JObject args = res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject;
        args["protocolId"] = new Newtonsoft.Json.Linq.JValue(_protocolId);
        if (_error != null)
        {
            // Only Name and Message are copied, the same two-field shape that ProtocolState.ToJson
            // uses.
            Newtonsoft.Json.Linq.JObject error_obj = new Newtonsoft.Json.Linq.JObject();
            error_obj["name"] = new Newtonsoft.Json.Linq.JValue(_error.Name);
            error_obj["message"] = new Newtonsoft.Json.Linq.JValue(_error.Message);
            args["error"] = error_obj;
        }

        return res;
    }
}
