/*
 * Defines the request that runs actions on a protocol and its response. The command inherits
 * parsing of the action list and repeat values from ProtocolActionRequestBase and adds only
 * protocolId. The response can carry an arbitrary JSON result object, assigned through the result
 * property before serialization.
 */
using System;

using LanriLio;

internal sealed class InvokeProtocolActionCommand : ProtocolActionRequestBase {
    public const String InvokeProtocolActionCommandName = "invokeProtocolActionCommand";
    String _protocolId;
    protected override Type ResponseType { get { return typeof(InvokeProtocolActionResponse); } }

    public InvokeProtocolActionCommand(Message msg) : base(msg) {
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

internal sealed class InvokeProtocolActionResponse : Response2 {
    public const String InvokeProtocolActionResponseName = "invokeProtocolActionResponse";
    Newtonsoft.Json.Linq.JObject _result;

    public InvokeProtocolActionResponse(InvokeProtocolActionCommand request) : base(request) { }

    public Newtonsoft.Json.Linq.JObject result {
        get {
            return _result;
        }
        set {
            _result = value;
        }
    }

    override protected Newtonsoft.Json.Linq.JObject ToJson() {
        Newtonsoft.Json.Linq.JObject res = base.ToJson();

        Newtonsoft.Json.Linq.JObject args = res[FIELD_DATA] as Newtonsoft.Json.Linq.JObject;
        // With no result assigned, the data object carries no result key at all rather than a null
        // value.
        if (_result != null)
        {
            args["result"] = _result;
        }

        return res;
    }
}
