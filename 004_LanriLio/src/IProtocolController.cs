/*
 * Contract for the protocol controller. It covers lifecycle calls, config, device discovery and
 * lookup, and message dispatch. Thirteen request kinds each map a Request2 to a Response2, and a
 * final method takes a Response2 back in.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LanriLio;
using LanriLio.Bridge.DeviceRegistry;
using Newtonsoft.Json.Linq;

/// <summary>
/// Declared without an access modifier, so the interface is internal to its assembly.
/// </summary>
interface IProtocolController {
  Task InitializeAsync();
  Task ShutdownAsync();
  Task PauseAsync();
  Task ResumeAsync();
  Task ApplyConfigAsync(Config c);
  IPeerManager Status { get; set; }
  /// <summary>
  /// The id list is optional and defaults to null.
  /// </summary>
  Task ScanAsync(List<string> protocolIds = null);
  Task CancelAsync();
  Task<IEnumerable<ProtocolControllerDevice>> FindDevicesAsync(string protocolId, string domainId);
  void ReleaseDevice(ProtocolBase protocol);
  Task DispatchAsync(Message msg);
  Task<Response2> RequestReadAsync(Request2 request);
  Task<Response2> RequestWriteAsync(Request2 request);
  Task<Response2> RequestExecAsync(Request2 request);
  Task<Response2> RequestSubscribeAsync(Request2 request);
  Task<Response2> RequestUnsubscribeAsync(Request2 request);
  Task<Response2> RequestEnumerateAsync(Request2 request);
  Task<Response2> RequestPairAsync(Request2 request);
  Task<Response2> RequestUnpairAsync(Request2 request);
  Task<Response2> RequestResetAsync(Request2 request);
  Task<Response2> RequestUpdateAsync(Request2 request);
  Task<Response2> RequestProbeAsync(Request2 request);
  Task<Response2> RequestCalibrateAsync(Request2 request);
  Task<Response2> RequestStatusAsync(Request2 request);
  Task ApplyResultAsync(Response2 response);
}
