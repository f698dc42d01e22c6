/*
 * Contract for a device registry. It posts messages and saves, removes, enables and resets
 * devices. It raises DevicesChanged, maps a targeted action to a device, reads records both async
 * and sync, logs protocol events and sets attribute ranges.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;

internal interface IDeviceRegistryClient
{
  Task PostMessageAsync(Message msg);
  Task<Response2> GetRecordAsync(Request2 request);
  /// <summary>
  /// When left out, force defaults to false.
  /// </summary>
  Task SaveDeviceAsync(DeviceBase device, bool notify, bool force = false);
  Task RemoveDeviceAsync(DeviceBase device);
  Task EnableDeviceAsync(DeviceBase device, bool enabled);
  void ResetDevice(DeviceBase device);
  Task RemoveByIdAsync(string deviceId);

  event EventHandler DevicesChanged;

  IDictionary<string, SortedJsonObject> GetDeviceMap(string protocolId);
  InvokeProtocolActionResponse ResolveDevice(TargetedActionCommand command);
  Response2 ReadRecord(Request2 request);
  Task LogEventAsync(ProtocolBase protocol, DateTimeOffset timestamp, string eventName, string details = null);
  Task SetRangeAsync(DeviceBase device, string attribute, RegistryDevice.Range range, short? step = null);
}
