using System.Threading.Tasks;

/// <summary>
/// A device found through DNS-SD (ServiceDiscovery); DeviceSync keeps one per advertised address.
/// Its hardware id is built from the advertisement as DeviceSync builds it, and Server holds the
/// latest advertisement.
/// </summary>
internal class ServerConnection : DeviceClient
{
	private readonly DeviceSync sync;

	public DeviceAdvertisement Server { get; private set; }

	public ServerConnection(DeviceBridgeProtocol protocol, DeviceAdvertisement advertisement, DeviceSync sync)
		: base(protocol, advertisement.DeviceId, RequestBuilder.BuildRequest(protocol.ProtocolId, advertisement), false, advertisement.DeviceName)
	{
		Server = advertisement;
		this.sync = sync;
	}

	/// <summary>
	/// Keeps the new advertisement and returns whether its device fields or endpoint differ from
	/// the one held before.
	/// </summary>
	public Task<bool> UpdateServerAsync(DeviceAdvertisement advertisement)
	{
		bool changed = !RequestBuilder.AreEqual(Server, advertisement);
		Server = advertisement;
		return Task.FromResult(changed);
	}

	/// <summary>
	/// Enabling hands the device to DeviceSync, whose discovery then runs while it holds any
	/// device; disabling takes it back.
	/// </summary>
	protected override async Task EnableAsync()
	{
		await base.EnableAsync();
		await sync.ReleaseDeviceAsync(this);
	}

	protected override async Task DisableAsync()
	{
		await base.DisableAsync();
		await sync.AcquireDeviceAsync(this);
	}
}
