/*
 * Defines the commands that stop pairing or unpairing, together with their responses.
 * StopRequestBase reads only protocolId from the message data. Each command maps to its own
 * response through ResponseType, and both responses derive from StopResponseBase, which adds
 * nothing.
 */
using System;

using LanriLio;

internal abstract class StopRequestBase : ProtocolMessageBase {
    String _protocolId;

    public StopRequestBase(Message msg) : base(msg) {
        // A missing protocolId yields null; no other fields are read for stop commands.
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

internal sealed class StopPairingCommand : StopRequestBase {
    public const String StopPairingCommandName = "stopPairingCommand";
    protected override Type ResponseType { get { return typeof(StopPairingResponse); } }

    public StopPairingCommand(Message msg) : base(msg) { }
}

internal sealed class StopUnpairingCommand : StopRequestBase {
    public const String StopUnpairingCommandName = "stopUnpairingCommand";
    protected override Type ResponseType { get { return typeof(StopUnpairingResponse); } }

    public StopUnpairingCommand(Message msg) : base(msg) { }
}

/// <summary>
/// Common base through which both stop responses can be handled; it carries no extra data.
/// </summary>
internal class StopResponseBase : Response2 {
    public StopResponseBase(StopRequestBase request) : base(request) { }
}

internal sealed class StopPairingResponse : StopResponseBase {
    public const String StopPairingResponseName = "stopPairingResponse";

    public StopPairingResponse(StopPairingCommand request) : base(request) { }
}

internal sealed class StopUnpairingResponse : StopResponseBase {
    public const String StopUnpairingResponseName = "stopUnpairingResponse";

    public StopUnpairingResponse(StopUnpairingCommand request) : base(request) { }
}
