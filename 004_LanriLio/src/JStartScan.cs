/*
 * Defines the command that starts a device scan and its empty response. The command reads an
 * optional list of protocol ids from the message data. When the key is absent, protocolIds stays
 * null, which is distinct from an empty list.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using LanriLio;

internal sealed class StartScanCommand : DiscoveryCommandBase {
    public const String StartScanCommandName = "startScanCommand";
    List<String> _protocolIds;
    protected override Type ResponseType { get { return typeof(StartScanResponse); } }

    public StartScanCommand(Message msg) : base(msg) {
        if (msg.Data["protocolIds"] != null) {
            _protocolIds = msg.Data["protocolIds"].ToObject<List<String>>();
        }
    }

    public List<String> protocolIds {
        get {
            return _protocolIds;
        }
        private set {
            _protocolIds = value;
        }
    }
}

internal sealed class StartScanResponse : Response2 {
    public const String StartScanResponseName = "startScanResponse";

    public StartScanResponse(StartScanCommand request) : base(request) { }
}
