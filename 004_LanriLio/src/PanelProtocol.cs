/*
 * A built-in protocol that serves the panel devices kept in its devices list. Configuring refills
 * the list and initializes each device's hardware id before starting. Periodic scans update each
 * device in turn. "Scan" actions return the device whose HwId equals the id in the request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio.Bridge.Protocols;
using Newtonsoft.Json.Linq;

/// <summary>
/// Carries the "HwId" object from the action data. The cast throws if that value is not a JSON
/// object.
/// </summary>
class HwIdAction : TargetedActionCommand
{
  private readonly SortedJsonObject command;
  public SortedJsonObject Command => command;

  public HwIdAction(InvokeProtocolActionCommand req, ActionCommandData act)
    : base(req, act)
  {
    command = new SortedJsonObject((JObject) act.Data["HwId"]);
  }
}

abstract class PanelProtocol : ProtocolBase
{
  public override string ProtocolId => LanriLio.Bridge.ProtocolIds.BuiltIn;

  public override string Version => "1.0.0";

  public override bool ShouldPeriodicallyScan => false;

  public override bool SupportsPairing => false;

  public override bool SupportsUnpairing => false;

  internal List<PanelDevice> devices = new List<PanelDevice>();

  public PanelProtocol(ProtocolHost parent)
    : base(parent)
  { }

  /// <summary>
  /// Only the "Scan" action becomes an HwIdAction, and every other action stays a plain
  /// TargetedActionCommand.
  /// </summary>
  public override TargetedActionCommand CreateProtocolAction(InvokeProtocolActionCommand req, ActionCommandData act)
  {
    switch (act.Action)
    {
      case "Scan":
        return new HwIdAction(req, act);
      default:
        return new TargetedActionCommand(req, act);
    }
  }

  /// <summary>
  /// HwIdActions go to DetailScanAsync. Every other action runs synchronously through the base and
  /// is wrapped in a completed task.
  /// </summary>
  public override Task<InvokeProtocolActionResponse> ExecuteActionAsync(TargetedActionCommand action)
  {
    if (action is HwIdAction scan)
      return DetailScanAsync(action as HwIdAction);

    return Task.FromResult(base.ExecuteAction(action));
  }

  /// <summary>
  /// Linear search that returns the first device whose HwId equals the requested one. No match
  /// gives a ValidationError in the response rather than an exception.
  /// </summary>
  Task<InvokeProtocolActionResponse> DetailScanAsync(HwIdAction cmd)
  {
    var data = cmd.CreateRequest();

    // Try to find the device
    foreach (var device in devices)
    {
      if (cmd.Command.Equals(device.HwId))
      {
        data.Data = device.BuildDeviceJson();
        return Task.FromResult(data);
      }
    }

    data.Error = new ValidationError("Device not found", true);
    return Task.FromResult(data);
  }

  /// <summary>
  /// Updates devices one after another and checks the token before each one, so cancelling stops
  /// before the next device.
  /// </summary>
  protected override async Task RunScanAsync(
    PowerState.PowerStateKind power,
    System.Threading.CancellationToken token,
    Func<bool> periodicScansWereCancelled)
  {
    foreach (PanelDevice device in devices)
    {
      token.ThrowIfCancellationRequested();
      await UpdateDeviceAsync(device, false);
    }
  }

  /// <summary>
  /// Stops the protocol before the device list is emptied.
  /// </summary>
  protected override async Task UnconfigureAsyncLocked()
  {
    await StopAsync(null);

    devices.Clear();
  }

  /// <summary>
  /// Initializes the hardware id of each device currently in the list. Subclasses can override this
  /// to fill the list first.
  /// </summary>
  protected virtual async Task AddDevices()
  {
    foreach (PanelDevice device in devices)
      await device.InitializeHwIdAsync();
  }

  /// <summary>
  /// The list is rebuilt only when the base DeviceKey and the bridge HwId are both set. StartAsync
  /// runs in either case.
  /// </summary>
  protected override async Task<ConfigureProtocolResponse> ConfigureAsyncLocked(ConfigureProtocolCommand cmd)
  {
    if (base.DeviceKey != null && Bridge.Settings.HwId != null)
    {
      devices.Clear();
      await AddDevices();
    }

    await StartAsync(null);

    return new ConfigureProtocolResponse(cmd);
  }

  /// <summary>
  /// Hides the base DeviceKey. It hashes the bridge HwId, a resource string and the network id into
  /// base64 SHA-1.
  /// </summary>
  public new string DeviceKey =>
    Sha1Hasher.ComputeSha1Base64(Bridge.Settings.HwId.ToString() + ResourceStrings.Lookup(10623) + Bridge.Settings.NetworkId);
}
