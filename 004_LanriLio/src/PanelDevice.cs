/*
 * Base for panel devices whose services, commands and pvars come from the abstract Description.
 * Execute, set and refresh requests look up the service by HwPanelId, then the command or pvar,
 * and call its delegate. Unknown ids throw a LanriLioException. InitializeHwIdAsync has to run
 * before BuildDeviceJson or scan matching, because it fills HwId. RequestHwIdAsync builds that id
 * from the protocol id, the device name and a hash of the current device status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Bridge.Protocols.Builtin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

abstract class PanelDevice : DeviceBase
{
  public abstract DeviceDesc Description { get; }

  public abstract string DeviceName { get; }

  public string Username { get; private set; }

  /// <summary>The prefix of this device's log lines: device id, user and bridge name.</summary>
  public string LogComponent { get; private set; }

  /// <summary>
  /// Passes true to the base, sets the signal range, ids and user, and builds the log prefix from
  /// the device id, the user and the bridge name.
  /// </summary>
  public PanelDevice(ProtocolBase protocol, string deviceId, string username)
    : base(protocol, true)
  {
    SignalRange = LanriLio.Bridge.DeviceRegistry.RegistryDevice.Range.Medium;
    DeviceId = deviceId;
    Username = username;
    LogComponent = $"{deviceId}, {username}, {protocol.Bridge.Settings.Name}:  ";
  }

  /// <summary>
  /// Stores the id from RequestHwIdAsync, then sets the protocol id as a JValue inside it, under
  /// the same two keys that RequestHwIdAsync uses.
  /// </summary>
  public async Task InitializeHwIdAsync()
  {
    HwId = await RequestHwIdAsync();
    HwId[ResourceStrings.Lookup(7080)][ResourceStrings.Lookup(11852)] = new JValue(Protocol.ProtocolId);
  }

  /// <summary>
  /// The service is checked before the command, and an unknown id of either kind gives a
  /// NetworkError. A command that exists but has no ExecAsync gives a LanriLioError instead. The
  /// delegate's task is returned as is.
  /// </summary>
  protected override Task<JToken> ExecuteCommandAsync(ExecPanelCmdCommand cmd)
  {
    if (!Description.HwPanel.TryGetValue(cmd.HwPanelId, out Service svc))
      throw new LanriLioException(new NetworkError($"Invalid service ID \"{cmd.HwPanelId}\".", true));
    if (!svc.Commands.TryGetValue(cmd.CmdName, out Command command))
      throw new LanriLioException(new NetworkError($"Invalid command ID \"{cmd.CmdName}\".", true));
    if (command.ExecAsync == null)
      throw new LanriLioException(new LanriLioError(ResourceStrings.Lookup(24631) + cmd.CmdName + "\".", true));
    return command.ExecAsync(cmd.CmdParams);
  }

  /// <summary>
  /// Same lookup order as ExecuteCommandAsync: the service first, then the pvar. A pvar without a
  /// Set delegate cannot be written.
  /// </summary>
  protected override Task SetPVarAsync(SetPanelPVarCommand cmd)
  {
    if (!Description.HwPanel.TryGetValue(cmd.HwPanelId, out Service svc))
      throw new LanriLioException(new NetworkError($"Invalid service ID \"{cmd.HwPanelId}\".", true));
    if (!svc.PVars.TryGetValue(cmd.PVarName, out PVar pvar))
      throw new LanriLioException(new NetworkError($"Invalid pvar ID \"{cmd.PVarName}\".", true));
    if (pvar.Set == null)
      throw new LanriLioException(new LanriLioError(ResourceStrings.Lookup(24640) + cmd.PVarName + "\".", true));
    return pvar.Set(cmd.PVarValue);
  }

  /// <summary>
  /// A null HwPanelId refreshes every pvar of every service that has a pvar map. A service with no
  /// names refreshes all of its pvars, or nothing if its map is null. With names, every name must
  /// resolve, and the first one missing throws before any refresh starts.
  /// </summary>
  protected override async Task RefreshPVarsAsync(RefreshPanelPVarsCommand cmd)
  {
    List<PVar> all;
    if (cmd.HwPanelId == null)
    {
      all = new List<PVar>();
      foreach (var svc in Description.HwPanel)
        if (svc.Value.PVars != null)
          foreach (var pvar in svc.Value.PVars.Values)
            all.Add(pvar);
    }
    else
    {
      if (!Description.HwPanel.TryGetValue(cmd.HwPanelId, out Service svc))
        throw new LanriLioException(new NetworkError($"Invalid service ID \"{cmd.HwPanelId}\".", true));
      if (cmd.PVarNames == null)
      {
        if (svc.PVars == null)
          return;

        all = svc.PVars.Values.ToList();
      }
      else
      {
        all = new List<PVar>();
        foreach (String pvarId in cmd.PVarNames)
        {
          if (svc.PVars == null || !svc.PVars.TryGetValue(pvarId, out PVar pvar))
            throw new LanriLioException(new NetworkError(
              String.Format("PVar(s) '{0}' not defined in the svc/pvar map.", cmd.PVarNames), true));

          all.Add(pvar);
        }
      }
    }

    // Refreshes are awaited one at a time in list order, and pvars without RefreshAsync are
    // skipped.
    foreach (PVar pvar in all)
    {
      if (pvar.RefreshAsync == null)
        continue;

      await pvar.RefreshAsync();
    }
  }

  public JObject BuildDeviceJson()
  {
    return new JObject {
      ["HwId"] = HwId,
      ["Device"] = JObject.FromObject(Description),
    };
  }

  protected async Task<SortedJsonObject> RequestHwIdAsync()
  {
    var protocolInfo = new JObject();
    var extra = new JObject();
    var identity = new JObject();
    protocolInfo[ResourceStrings.Lookup(11852)] = Protocol.ProtocolId;
    protocolInfo[ResourceStrings.Lookup(24686)] = DeviceName;
    // The status is normalized and serialized without formatting, then joined with the bridge
    // username and hashed. The same status and user always give the same hash, so equal ids can be
    // compared in scans.
    var status = await DeviceStatusProvider.GetStatusAsync();
    string hash = Sha1Hasher.ComputeSha1Base64(
      status.Normalize().ToString(Formatting.None) + Protocol.Bridge.Settings.Username);
    identity[ResourceStrings.Lookup(6018)] = hash;
    // The extra section is always left empty.
    return new SortedJsonObject {
      [ResourceStrings.Lookup(7080)] = protocolInfo,
      [ResourceStrings.Lookup(7127)] = extra,
      [ResourceStrings.Lookup(7104)] = identity,
    };
  }
}
