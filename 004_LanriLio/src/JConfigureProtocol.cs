/*
 * Defines a request that configures one protocol and the response that reports its resulting
 * state. The command reads protocolId and an optional config object from the incoming message
 * data. The response is built from the command and, when a state has been assigned, adds it under
 * info in the base data object.
 */
using System;

using LanriLio;

internal sealed class ConfigureProtocolCommand : ProtocolMessageBase {
    public const String ConfigureProtocolCommandName = "configureProtocolCommand";
    String _protocolId;
    Newtonsoft.Json.Linq.JObject _config;
    protected override Type ResponseType { get { return typeof(ConfigureProtocolResponse); } }

    public ConfigureProtocolCommand(Message msg) : base(msg) {
        _protocolId = (String)msg.Data["protocolId"];
        // A missing config, or one that is not a JSON object (a string, an array or null), leaves
        // protocolConfig null; protocolId has already been read by then, so the early return loses
        // nothing.
        if (msg.Data["config"] == null || msg.Data["config"].Type != Newtonsoft.Json.Linq.JTokenType.Object)
        {
            return;
        }
        _config = (Newtonsoft.Json.Linq.JObject)msg.Data["config"];
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    public Newtonsoft.Json.Linq.JObject protocolConfig {
        get {
            return _config;
        }
        private set {
            _config = value;
        }
    }
}

internal sealed class ConfigureProtocolResponse : Response2 {
    public const String ConfigureProtocolResponseName = "configureProtocolResponse";
    ProtocolState _info;

    public ConfigureProtocolResponse(ConfigureProtocolCommand request) : base(request) { }

    public ProtocolState info {
        get {
            return _info;
        }
        set {
            _info = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        Newtonsoft.Json.Linq.JObject args = res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject;
        if (_info != null)
        {
            args["info"] = _info.ToJson();
        }

        return res;
    }
}
