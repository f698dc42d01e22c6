using Newtonsoft.Json.Linq;

/// <summary>What the bridge reports about itself in a GetInfoResponse.</summary>
internal class ClientInfo
{
    public string AppVersion { get; set; }
    public string BridgeId { get; set; }
    public string ProtocolVersion { get; set; }

    public JObject ToJson() => new JObject
    {
        ["appVersion"] = AppVersion,
        ["bridgeId"] = BridgeId,
        ["protocolVersion"] = ProtocolVersion,
    };
}
