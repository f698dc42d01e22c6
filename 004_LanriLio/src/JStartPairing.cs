/*
 * Defines the commands that start pairing or unpairing on a protocol, together with their
 * responses. For both commands, PairingRequestBase reads protocolId and an optional args object
 * from the message data. Each command names its matching response through ResponseType. Both
 * responses share PairingStartResponseBase, which adds nothing to the base response.
 */
using System;

using LanriLio;

internal abstract class PairingRequestBase : ProtocolMessageBase {
    String _protocolId;
    Newtonsoft.Json.Linq.JObject _args;

    public PairingRequestBase(Message msg) : base(msg) {
        _protocolId = (String)msg.Data["protocolId"];
        // A missing args key leaves args null; a value that is present must be a JSON object for
        // the cast to succeed.
        _args = (Newtonsoft.Json.Linq.JObject)msg.Data["args"];
    }

    public String protocolId {
        get {
            return _protocolId;
        }
        private set {
            _protocolId = value;
        }
    }

    public Newtonsoft.Json.Linq.JObject args {
        get {
            return _args;
        }
        private set {
            _args = value;
        }
    }
}

internal sealed class StartPairingCommand : PairingRequestBase {
    public const String StartPairingCommandName = "startPairingCommand";
    protected override Type ResponseType { get { return typeof(StartPairingResponse); } }

    public StartPairingCommand(Message msg) : base(msg) { }
}

internal sealed class StartUnpairingCommand : PairingRequestBase {
    public const String StartUnpairingCommandName = "startUnpairingCommand";
    protected override Type ResponseType { get { return typeof(StartUnpairingResponse); } }

    public StartUnpairingCommand(Message msg) : base(msg) { }
}

/// <summary>
/// Lets code handle both pairing responses through one type; it carries no extra data.
/// </summary>
internal class PairingStartResponseBase : Response2 {
    public PairingStartResponseBase(PairingRequestBase request) : base(request) { }
}

internal sealed class StartPairingResponse : PairingStartResponseBase {
    public const String StartPairingResponseName = "startPairingResponse";

    public StartPairingResponse(StartPairingCommand request) : base(request) { }
}

internal sealed class StartUnpairingResponse : PairingStartResponseBase {
    public const String StartUnpairingResponseName = "startUnpairingResponse";

    public StartUnpairingResponse(StartUnpairingCommand request) : base(request) { }
}
