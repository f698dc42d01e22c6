/*
 * Builds an outgoing event announcing a hardware panel by its hwId, optionally with its
 * configuration. ToJson extends the base message JSON by writing into the object held under
 * FIELD_DATA, and the constructor passes "all" as the base's second argument.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal sealed class HwPanelConnectedEvent : Outgoing {
    public const String HwPanelConnectedEventName = "hwPanelConnectedEvent";
    String _hwId;
    JObject _config;

    public HwPanelConnectedEvent(String bridgeId, String hwId, JObject config) : base(bridgeId, "all") {
        _hwId = hwId;
        _config = config;
    }

    public String hwId {
        get {
            return _hwId;
        }
        private set {
            _hwId = value;
        }
    }

    public JObject config {
        get {
            return _config;
        }
        private set {
            _config = value;
        }
    }

    override protected JObject ToJson() {
        JObject res = base.ToJson();
        JObject args = res[FIELD_DATA] as JObject;
        args["hwId"] = new JValue(_hwId);
        // With no configuration given, the config key is left out entirely rather than written as
        // null.
        if (_config != null) {
            args["config"] = _config;
        }
        return res;
    }
}
