using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using LanriLio;
using LanriLio.Droid;
using LanriLio.Bridge.DeviceRegistry;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    [Collection("AppContext")]
    public class BleScanTests
    {
        static readonly TimeSpan HangGuard = TimeSpan.FromSeconds(30);

        /// <summary>The started service's host, once its start has made it.</summary>
        static ServiceHost HostOf(LanriLioService service)
        {
            var hostField = typeof(LanriLioService).GetField("_lanriLio", BindingFlags.NonPublic | BindingFlags.Instance);
            ServiceHost host = null;
            for (var clock = Stopwatch.StartNew(); host == null && clock.Elapsed < HangGuard; Thread.Sleep(50))
                host = (ServiceHost)hostField.GetValue(service);
            return host;
        }

        /// <summary>
        /// With the bridge service started as Android starts it and its Bluetooth LE protocol configured,
        /// an advertisement the adapter reports reaches the edge as a range update for the advertiser.
        /// </summary>
        [Fact]
        public void AdvertisementReachesTheEdgeAsARangeUpdate()
        {
            BluetoothAdapter.DefaultAdapter.State = State.On;
            var service = new LanriLioService();
            service.OnCreate();
            var host = HostOf(service);
            var edge = new BlockingCollection<global::LanriLio.Message>();
            host.Router.UpperEdgeHandler = m => { edge.Add(m); return Task.CompletedTask; };
            try
            {
                // The configuration the host hands the bridge, with the Active power profile set in
                // code: nothing in the host sets Config.Profile yet, and the scans run by it.
                host.Bridge.ApplyConfigAsync(new Config { DeviceRangeReporting = DeviceRangeReporting.All, Profile = new ActiveState() }).Wait();
                var configure = new ConfigureProtocolCommand(new global::LanriLio.Message(2, "edge", "bridge", "configure",
                    new JObject { ["protocolId"] = global::LanriLio.Bridge.ProtocolIds.BluetoothGatt }));
                Assert.Null(host.Bridge.RequestExecAsync(configure).Result.Error);

                // An advertiser the registry does not know counts from its second sighting on.
                var phone = new BluetoothDevice("0A:1B:2C:3D:4E:5F") { Type = BluetoothDeviceType.Le };
                DeviceRangeUpdateEvent update = null;
                for (var clock = Stopwatch.StartNew(); update == null && clock.Elapsed < HangGuard;)
                {
                    BluetoothAdapter.DefaultAdapter.BluetoothLeScanner.Report(new ScanResult(phone, new ScanRecord(), -60, 0));
                    if (edge.TryTake(out global::LanriLio.Message m, TimeSpan.FromMilliseconds(200)))
                        update = m as DeviceRangeUpdateEvent;
                }

                Assert.NotNull(update);
                Assert.Equal("0A:1B:2C:3D:4E:5F", update.DeviceStatus);
                Assert.Equal(RegistryDevice.Range.Medium, update.DesiredRange);
            }
            finally
            {
                service.OnDestroy();
                BluetoothAdapter.DefaultAdapter.State = State.Off;
            }
        }

        /// <summary>
        /// A GATT link made with autoConnect through the configured Bluetooth LE protocol, once its services are
        /// discovered, reports its loss when the device drops the link and goes back to waiting for it.
        /// </summary>
        [Fact]
        public void LostLinkIsReportedAndAutoConnectWaitsForIt()
        {
            BluetoothAdapter.DefaultAdapter.State = State.On;
            var service = new LanriLioService();
            service.OnCreate();
            var host = HostOf(service);
            try
            {
                var configure = new ConfigureProtocolCommand(new global::LanriLio.Message(2, "edge", "bridge", "configure",
                    new JObject { ["protocolId"] = global::LanriLio.Bridge.ProtocolIds.BluetoothGatt }));
                Assert.Null(host.Bridge.RequestExecAsync(configure).Result.Error);
                var protocols = (ConcurrentDictionary<string, ProtocolBase>)typeof(ProtocolBridge)
                    .GetField("protocols", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Bridge);
                var scanner = (BleDeviceScanner)protocols[global::LanriLio.Bridge.ProtocolIds.BluetoothGatt];

                var connection = new GattConnection(new BluetoothDevice("0A:1B:2C:3D:4E:5F") { Type = BluetoothDeviceType.Le }, scanner);
                var up = new TaskCompletionSource<bool>();
                var down = new TaskCompletionSource<bool>();
                connection.ConnectionChanged += (s, connected) => (connected ? up : down).TrySetResult(true);
                var connect = connection.ConnectAsync(true);
                Assert.True(connect.Wait(HangGuard) && connect.Result);
                var gatt = (BluetoothGatt)typeof(GattConnection).GetProperty("Gatt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connection);

                connection.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected);
                connection.OnServicesDiscovered(gatt, GattStatus.Success);
                Assert.True(up.Task.Wait(HangGuard));

                connection.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Disconnected);
                Assert.True(down.Task.Wait(HangGuard));
                Assert.Equal(GattConnection.ConnectionState.Connecting, connection.State);
            }
            finally
            {
                service.OnDestroy();
                BluetoothAdapter.DefaultAdapter.State = State.Off;
            }
        }
    }
}
