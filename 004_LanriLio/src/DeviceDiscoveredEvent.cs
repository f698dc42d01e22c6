/*
 * Builds the outgoing JSON for device discovered and undiscovered events. Each class keeps the
 * discovery info and scan ID given at construction. Its ToJson adds fields under the data object
 * of the base message. The discovered event can also stamp a command signature into the discovery
 * info and recompute the discovery ID from the signed status.
 */
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Bridge.Protocols;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class DeviceDiscoveredEvent : Outgoing {
    public const string EventName = "deviceDiscoveredEvent";
    private DiscoveryInfo _DiscoveryInfo;
    public DiscoveryInfo DiscoveryInfo {
        get => _DiscoveryInfo;
        private set { _DiscoveryInfo = value; }
    }

    private string ScanIdHash;
    public string ScanId { 
        get => ScanIdHash;
        private set { ScanIdHash = value; }
    }

    /// <summary>
    /// Optional signature holding sign and nonce; when null, the discovery info is sent exactly as
    /// LocalDiscoveryInfo serializes it.
    /// </summary>
    private SortedJsonObject _signature;

    public DeviceDiscoveredEvent(string bridgeId, DiscoveryInfo discoveryInfo, string scanId, SortedJsonObject commandSignature = null) 
        : base(bridgeId, EventName) {
        this.DiscoveryInfo = discoveryInfo;
        this.ScanId = scanId;

        _signature = commandSignature;
    }

    protected override JObject ToJson() {
        var json = base.ToJson();
        var data = json[FIELD_DATA] as JObject;

        // Only a LocalDiscoveryInfo is written; for any other DiscoveryInfo type the discoveryInfo
        // key is left out of data entirely.
        if (DiscoveryInfo is LocalDiscoveryInfo) {
            data["discoveryInfo"] = ((LocalDiscoveryInfo)DiscoveryInfo).ToJson();
            if (_signature != null) {
                // The serialized LocalDiscoveryInfo must contain a status object at this point,
                // because sign and nonce are written into it.
                data["discoveryInfo"]["status"]["sign"] = _signature["sign"];
                data["discoveryInfo"]["status"]["nonce"] = _signature["nonce"];
                // The discovery ID is computed after sign and nonce are inserted, so it is derived
                // from the signed status; computing it before those two lines would give an ID of
                // the unsigned status.
                data["discoveryInfo"]["discoveryId"] = BridgeDiscoveryService.SerializeRequest(
                                new SortedJsonObject((JObject)data["discoveryInfo"]["status"]));
            }
        }
        // scanId is omitted, rather than sent as null, when no scan ID was given.
        if (ScanIdHash != null) {
            data["scanId"] = ScanIdHash;
        }

        return json;
    }
}

class DeviceUndiscoveredEvent : Outgoing 
{
    public const string EventName = "deviceUndiscoveredEvent";
    private DiscoveryInfo _DiscoveryInfo;
    public DiscoveryInfo DiscoveryInfo {
        get => _DiscoveryInfo;
        private set { _DiscoveryInfo = value; }
    }

    private string ScanIdHash;
    public string ScanId { 
        get => ScanIdHash;
        private set { ScanIdHash = value; }
    }

    public DeviceUndiscoveredEvent(string bridgeId, DiscoveryInfo discoveryInfo, string scanId) : base(bridgeId, EventName) {
        this.DiscoveryInfo = discoveryInfo;
        this.ScanId = scanId;
    }

    protected override JObject ToJson() {
        var json = base.ToJson();
        var data = json[FIELD_DATA] as JObject;

        // Same rule as the discovered event, but no signature is applied, so the discovery ID
        // stays as LocalDiscoveryInfo produces it.
        if (DiscoveryInfo is LocalDiscoveryInfo) {
            data["discoveryInfo"] = ((LocalDiscoveryInfo)DiscoveryInfo).ToJson();
        }
        if (ScanIdHash != null) {
            data["scanId"] = ScanIdHash;
        }

        return json;
    }
}
