/*
 * Exercises the LAN side of the bridge: an event server that survives an unreadable request,
 * one-at-a-time running of event work for one device key, device registration from DNS-SD
 * notifications, and cleanup after a failed page probe. The service tests start LanriLioService as
 * Android does and wait for its initialized flag before reading its host. ConfigureLan then routes
 * a configure command through the router's UpperEdge channel before configuring the LAN protocol
 * on the bridge. Private state is read by reflection, and each started service or server is
 * stopped in a finally.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LanriLio.Bridge.DeviceRegistry;
using LanriLio.Droid;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    public class LanSyncTests
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Looks the field up on the runtime type of target, so a private field declared only on a
        /// base class is not found and the call throws.
        /// </summary>
        static T Field<T>(object target, string name) =>
            (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary>
        /// Unlike a bool-returning wait, this one asserts itself: it polls every 20 ms for up to 30
        /// s, then checks the condition once more, so a condition that turns true right at the
        /// deadline still passes.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow + HangGuard;
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>
        /// Every call builds a fresh record with the same loopback endpoint and TXT values, so two
        /// calls describe the same device at the same address.
        /// </summary>
        static DeviceAdvertisement Advertisement()
        {
            var record = new ServiceRecord { ServiceName = "lan-1", ServiceType = ResourceStrings.Get(12220), Domain = "local", Endpoint = new IPEndPoint(IPAddress.Loopback, 5000) };
            record.Txt.AddString(ResourceStrings.Get(8392), "name");
            record.Txt.AddString(ResourceStrings.Get(8396), "maker");
            record.Txt.AddString(ResourceStrings.Get(11886), "hw-1");
            record.Txt.AddString(ResourceStrings.Get(8320), "2.0");
            return DeviceAdvertisement.Endpoint(record);
        }

        static async Task<string> AskAsync(int port, string request)
        {
            using var tcp = new System.Net.Sockets.TcpClient();
            await tcp.ConnectAsync(IPAddress.Loopback, port);
            var stream = tcp.GetStream();
            await stream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(request));
            // Shutting down the send side gives the server end of input, so it can answer and
            // close, and ReadToEndAsync can finish.
            tcp.Client.Shutdown(System.Net.Sockets.SocketShutdown.Send);
            // Only the read is bounded; after 30 s WaitAsync throws a TimeoutException instead of
            // hanging the test.
            return await new System.IO.StreamReader(stream).ReadToEndAsync().WaitAsync(HangGuard);
        }

        /// <summary>The event server answers a request it cannot read with an error, and goes on serving the next one.</summary>
        [Fact]
        public async Task EventServerKeepsServingAfterAnUnreadableRequest()
        {
            var server = new SocketServer(new ResourceCache(new System.Net.Http.HttpClient()));
            await server.StartAsync();
            try
            {
                int port = ((IPEndPoint)server.Listener.LocalEndpoint).Port;
                // The same unreadable request is sent twice: the second identical answer shows the
                // listener is still accepting after the first.
                Assert.Equal(ResourceStrings.Lookup(18053), await AskAsync(port, "hello\r\n"));
                Assert.Equal(ResourceStrings.Lookup(18053), await AskAsync(port, "hello\r\n"));
            }
            finally
            {
                // Stopped in finally so a failed assertion does not leave the listener bound.
                await server.StopAsync();
            }
        }

        /// <summary>Runs queued tasks only when told, newest first, as a pool thread takes its own queue.</summary>
        sealed class ManualScheduler : TaskScheduler
        {
            /// <summary>
            /// Shared between the thread that queues tasks and Run, hence every access holds the
            /// lock.
            /// </summary>
            readonly System.Collections.Generic.List<Task> queued = new System.Collections.Generic.List<Task>();
            protected override void QueueTask(Task task) { lock (queued) queued.Add(task); }
            /// <summary>
            /// Refusing inline execution sends every task for this scheduler through the queue, so
            /// nothing runs until Run drains it.
            /// </summary>
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
            protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks() { lock (queued) return queued.ToArray(); }

            public void Run(Action action)
            {
                // Queues the action itself; Run then drains that task and anything queued while
                // draining before returning.
                Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, this);
                while (true)
                {
                    Task next;
                    lock (queued)
                    {
                        if (queued.Count == 0)
                            return;
                        // Takes the last queued task first; if a step queues B and then C, C runs
                        // before B.
                        next = queued[^1];
                        queued.RemoveAt(queued.Count - 1);
                    }
                    TryExecuteTask(next);
                }
            }
        }

        /// <summary>
        /// Event requests for one device run one at a time: when the first finishes and the second
        /// starts, the device's queue is kept, so a third waits for the second.
        /// </summary>
        [Fact]
        public void EventWorkForOneDeviceRunsOneAtATime()
        {
            var scheduler = new ManualScheduler();
            var runner = new KeyedTaskRunner();
            var first = new TaskCompletionSource();
            var second = new TaskCompletionSource();
            bool thirdStarted = false;
            scheduler.Run(() =>
            {
                // Both calls use key "uuid-1", so the second call's work must wait until the first
                // task completes.
                runner.Execute("uuid-1", false, () => first.Task);
                runner.Execute("uuid-1", false, () => second.Task);
            });
            // Completing first lets the second start; the continuations this queues are drained
            // within this Run.
            scheduler.Run(() => first.SetResult());
            // A third request for the same key arrives while second is still pending, so it must
            // stay queued.
            scheduler.Run(() => runner.Execute("uuid-1", false, () => { thirdStarted = true; return Task.CompletedTask; }));
            Assert.False(thirdStarted);
            // Completing second releases the third, which then runs within this same Run.
            scheduler.Run(() => second.SetResult());
            Assert.True(thirdStarted);
        }

        /// <summary>The running service's LAN protocol, configured as the edge configures it.</summary>
        DeviceBridgeProtocol ConfigureLan(LanriLioService service)
        {
            var host = Field<ServiceHost>(service, "_lanriLio");
            // The configure carries only a bridgeId and an empty second object; the assertion only
            // requires routing to complete within 30 s.
            Assert.True(host.Router.RouteAsync(ChannelRouter.ChannelType.UpperEdge, new global::LanriLio.Message(2, "edge", "bridge", ResourceStrings.Lookup(7974), new JObject
            {
                ["requestId"] = "b1",
                [ResourceStrings.Lookup(6857)] = new JObject { ["bridgeId"] = "bridge-1" },
                [ResourceStrings.Lookup(6087)] = new JObject(),
            })).Wait(HangGuard));
            // Only completion within the guard is asserted here, not the answer's content.
            Assert.True(host.Bridge.RequestExecAsync(new ConfigureProtocolCommand(new global::LanriLio.Message(2, "edge", "bridge", ConfigureProtocolCommand.ConfigureProtocolCommandName,
                new JObject { ["requestId"] = "c1", ["protocolId"] = global::LanriLio.Bridge.ProtocolIds.LAN, ["config"] = new JObject() }))).Wait(HangGuard));
            return (DeviceBridgeProtocol)Field<ConcurrentDictionary<string, ProtocolBase>>(host.Bridge, "protocols")[global::LanriLio.Bridge.ProtocolIds.LAN];
        }

        /// <summary>
        /// A device the DNS-SD discovery reports is registered with the LAN protocol at medium range;
        /// reported again at the same address with the same identity it stays the same device; lost,
        /// it is unregistered and unreachable.
        /// </summary>
        [Fact]
        public void AdvertisedDeviceIsRegisteredKeptAndDropped()
        {
            var service = new LanriLioService();
            service.OnCreate();
            // The host field is read later, so the service must finish its start first.
            WaitFor(() => Field<bool>(service, "_isInitialized"));
            try
            {
                var lan = ConfigureLan(service);
                var sync = Field<DeviceSync>(lan, "deviceSync");
                var devices = Field<ConcurrentDictionary<SortedJsonObject, DeviceClient>>(lan, "devicesByHwId");
                string name = new IPEndPoint(IPAddress.Loopback, 5000).ToString();

                // Notifications go straight into the DeviceSync observer; processing is
                // asynchronous, hence the poll that follows.
                sync.OnNext(new ServiceDiscovery.ServiceNotification(name, ServiceDiscovery.ServiceNotification.ChangeKind.Added, Advertisement()));
                WaitFor(() => devices.Count == 1);
                var device = Assert.IsType<ServerConnection>(devices.Values.Single());
                Assert.Equal(RegistryDevice.Range.Medium, device.SignalRange);

                var seen = device.LastSeen;
                // A short pause lets LastSeen measurably advance on the repeated sighting.
                Thread.Sleep(20);
                sync.OnNext(new ServiceDiscovery.ServiceNotification(name, ServiceDiscovery.ServiceNotification.ChangeKind.Added, Advertisement()));
                WaitFor(() => device.LastSeen > seen);
                // A repeated Added with the same name and identity must refresh the existing
                // object, not add a second one.
                Assert.Same(device, devices.Values.Single());

                // A Removed notification carries no advertisement, only the name.
                sync.OnNext(new ServiceDiscovery.ServiceNotification(name, ServiceDiscovery.ServiceNotification.ChangeKind.Removed));
                WaitFor(() => devices.IsEmpty);
                // The object captured before removal is still inspected, to show it was marked
                // unreachable as it was dropped.
                Assert.Equal(RegistryDevice.Range.Unreachable, device.SignalRange);
            }
            finally
            {
                service.OnDestroy();
            }
        }

        /// <summary>
        /// A keep-alive probe of a LAN page that fails leaves no entry behind, so the page is probed
        /// again in a later scan, and its task completes, so stopping the LAN sync is not failed by it.
        /// </summary>
        [Fact]
        public async Task FailedPageProbeIsClearedAndDoesNotFailStop()
        {
            var service = new LanriLioService();
            service.OnCreate();
            WaitFor(() => Field<bool>(service, "_isInitialized"));
            try
            {
                var lan = ConfigureLan(service);
                var manager = Field<DeviceSyncManager>(lan, "syncManager");
                // Entries are keyed by device id; a finished probe is expected to remove its own
                // entry.
                var probes = Field<ConcurrentDictionary<string, Task>>(manager, "restartScanningTasks");
                var page = new CatalogClient(new System.Net.Http.HttpClient(), "page-1", new Uri("http://127.0.0.1:1/description.xml"), null, null, null, null);
                var device = new EdgeConnector(lan, page, manager);
                var continueProbe = typeof(DeviceSyncManager).GetMethod("ContinueProbeAsync", BindingFlags.NonPublic | BindingFlags.Instance);

                var probe = new TaskCompletionSource<bool>();
                // The entry completes only after ContinueProbeAsync has run on the finished probe
                // task; Unwrap makes it follow that call's task, not just the invocation.
                probes.TryAdd(device.DeviceId, probe.Task.ContinueWith(p => (Task)continueProbe.Invoke(manager, new object[] { device, p })).Unwrap());
                // Kept before the fault, since the dictionary entry is expected to disappear.
                var probed = probes[device.DeviceId];
                // A faulted HttpRequestException drives ContinueProbeAsync down its failure path.
                probe.SetException(new System.Net.Http.HttpRequestException("refused"));
                // WhenAny completes whether probed faults or not, so the await does not rethrow;
                // WaitAsync bounds the wait.
                await Task.WhenAny(probed).WaitAsync(HangGuard);

                Assert.Empty(probes);
                // StopAsync must complete without fault even though a probe failed during the run.
                await manager.StopAsync().WaitAsync(HangGuard);
                Assert.False(Field<bool>(manager, "isRunning"));
            }
            finally
            {
                service.OnDestroy();
            }
        }
    }
}
