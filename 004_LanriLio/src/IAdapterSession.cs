/*
 * Contract for an adapter session. It starts and stops, sends messages and applies config. It
 * keeps device records and their state up to date and raises StateChanged. It answers status,
 * info, config, state, history and summary queries with Response2 results.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio;
using Newtonsoft.Json.Linq;

internal interface IAdapterSession
{
  /// <summary>
  /// The property has a setter, so the controller can be attached or replaced after the session
  /// exists.
  /// </summary>
  IProtocolController Controller { get; set; }

  Task StartAsync();
  Task StopAsync();
  Task SendMessageAsync(Message msg);
  Task ApplyConfigAsync(Config config);
  Task UpdateDeviceAsync(DeviceBase device);
  void ClearDevice(DeviceBase device);
  Task UpdateDeviceStateAsync(DeviceBase device, JObject state);
  Task DeleteDeviceAsync(DeviceBase device);

  event EventHandler StateChanged;

  Task PublishDevicesAsync(Dictionary<string, SortedJsonObject> devices, bool notify, bool force);
  IDictionary<string, SortedJsonObject> GetDevices(string protocolId);
  Task<Response2> GetStatusAsync(Request2 request);
  Task<Response2> GetInfoAsync(Request2 request);
  Task<Response2> GetConfigAsync(Request2 request);
  Task<Response2> GetStateAsync(Request2 request);
  Task<Response2> GetHistoryAsync(Request2 request);
  Task<Response2> GetSummaryAsync(Request2 request);
}
