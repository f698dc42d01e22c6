/*
 * Defines the command that removes a protocol's configuration, identified only by protocolId from
 * the message data, and its response, which adds nothing to the base response.
 */
using System;

using LanriLio;

internal sealed class UnconfigureProtocolCommand : ProtocolMessageBase {
    public const String UnconfigureProtocolCommandName = "unconfigureProtocolCommand";
    String _protocolId;
    protected override Type ResponseType { get { return typeof(UnconfigureProtocolResponse); } }

    public UnconfigureProtocolCommand(Message msg) : base(msg) {
        // A missing protocolId is not rejected here; the property is simply null.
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

internal sealed class UnconfigureProtocolResponse : Response2 {
    public const String UnconfigureProtocolResponseName = "unconfigureProtocolResponse";

    public UnconfigureProtocolResponse(UnconfigureProtocolCommand request) : base(request) { }
}
