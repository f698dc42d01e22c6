using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A device found as a page by LAN discovery (PageListener). DeviceSyncManager keeps one per page id
/// (its DeviceId), records the announcement it came with and checks it by fetching the page's
/// description again.
/// </summary>
class EdgeConnector : DeviceClient {
    readonly CatalogClient page;
    readonly DeviceSyncManager manager;

    public EdgeConnector(DeviceBridgeProtocol protocol, CatalogClient page, DeviceSyncManager manager) : base(protocol, page.Id, BuildHwId(protocol, page), false) {
        this.page = page;
        this.manager = manager;
    }

    /// <summary>
    /// The latest announcement of the page: the page and the discovery answer that carried it.
    /// </summary>
    public PageListener.PageFoundEventArgs Discovery { get; set; }

    public void UpdateLastActivity() {
        LastSeen = DateTimeOffset.Now;
    }

    /// <summary>
    /// True when the page's description is fetched again within the timeout and still lists the
    /// page.
    /// </summary>
    public Task<bool> KeepAliveAsync(TimeSpan timeout) {
        return PageListener.TryRefreshAsync(page, timeout);
    }

    /// <summary>
    /// The same check as KeepAliveAsync, with the request timeout.
    /// </summary>
    public Task<bool> CheckConnectionAsync() {
        return KeepAliveAsync(AppConstants.RequestTimeout);
    }

    /// <summary>
    /// The page's element of its description, as JSON.
    /// </summary>
    public Task<JToken> GetDeviceInfoAsync() {
        return Task.FromResult<JToken>(JObject.Parse(JsonConvert.SerializeXNode(page.Element)));
    }

    /// <summary>
    /// Enabling hands the device to the manager, which scans for it periodically and starts its
    /// session once it answers; disabling takes it back out.
    /// </summary>
    protected override async Task EnableAsync() {
        await base.EnableAsync();
        await manager.UpdateDeviceStateAsync(this);
    }

    protected override async Task DisableAsync() {
        await base.DisableAsync();
        await manager.ForgetDeviceAsync(this);
    }

    public override string ToString() {
        return DeviceId + " (" + page.Location + ")";
    }

    /// <summary>
    /// The protocol and the page id, so a page is the same device at whatever address it is found.
    /// </summary>
    static SortedJsonObject BuildHwId(ProtocolBase protocol, CatalogClient page) {
        return new SortedJsonObject {
            ["Bridge"] = new JObject { ["Id"] = protocol.ProtocolId },
            ["Device"] = new JObject { ["Id"] = page.Id },
        };
    }
}
