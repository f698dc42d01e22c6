using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Gms.Common;
using Android.Gms.Location;
using Android.Service.Notification;
using LanriLio.Bridge;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.LanriLio
{
    /// <summary>
    /// What the phone itself tells the edge: its location with each range report, and the
    /// notifications the notification listener hears, through a receiver the app device registers.
    /// </summary>
    [Collection("AppContext")]
    public class LocationTests : EdgeRun, IDisposable
    {
        // Set before the base starts the service: the location service looks for Play services
        // when the host is made, and the Bluetooth protocols for an adapter that is on.
        readonly bool phoneSetUp = SetUpPhone(true);

        static bool SetUpPhone(bool on)
        {
            GoogleApiAvailability.Instance.Availability = on ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
            SettingsClient.LocationEnabled = on;
            LocationServices.FusedLocationApi.LastLocation = on ? new Android.Locations.Location("fused") { Latitude = 48.25, Longitude = 16.5, Accuracy = 12 } : null;
            BluetoothAdapter.DefaultAdapter.State = on ? State.On : State.Off;
            return on;
        }

        void IDisposable.Dispose()
        {
            Dispose();
            SetUpPhone(false);
        }

        /// <summary>The edge's configure-protocol request for one protocol; gives the answer's error.</summary>
        JToken ConfigureProtocol(string protocolId)
        {
            Send(ResourceStrings.Lookup(2128), new JObject { ["requestId"] = "configure-" + protocolId, ["protocolId"] = protocolId, ["config"] = new JObject() });
            var data = global::LanriLio.Constants.Field_Data;
            return Receive(m => (string)m[data]?["responseId"] == "configure-" + protocolId)[data]["error"];
        }

        /// <summary>Waits for the range report of one advertiser while the adapter keeps reporting it.</summary>
        JObject RangeReport(string address)
        {
            var advertiser = new BluetoothDevice(address) { Type = BluetoothDeviceType.Le };
            using var scans = new Timer(_ => BluetoothAdapter.DefaultAdapter.BluetoothLeScanner.Report(new ScanResult(advertiser, new ScanRecord(), -60, 0)), null, 0, 200);
            var data = ResourceStrings.Lookup(6174);
            return (JObject)Receive(m => (string)m["type"] == ResourceStrings.Lookup(3690) && (string)m[data]?[ResourceStrings.Lookup(21072)] == address)[data];
        }

        /// <summary>An advertiser's range report reaches the edge with the phone's last known position.</summary>
        [Fact]
        public void RangeReportsCarryThePhonesLocation()
        {
            Configure("t1", new JObject { ["deviceRangeReporting"] = "All" });
            Assert.Null(ConfigureProtocol(ProtocolIds.BluetoothGatt));

            var location = (JObject)RangeReport("0A:1B:2C:3D:4E:5F")[ResourceStrings.Lookup(21082)];
            Assert.Equal(48.25, (double)location["latitude"]);
            Assert.Equal(16.5, (double)location["longitude"]);
            Assert.Equal(12, (double)location["geoAccuracy"]);
        }

        /// <summary>The location sensor's op panel: shutdown stops the phone's location tracking, restart starts it again.</summary>
        [Fact]
        public async Task LocationSensorShutdownStopsTrackingAndRestartStartsIt()
        {
            Configure("t1");
            var protocols = (ConcurrentDictionary<string, ProtocolBase>)typeof(ProtocolBridge).GetField("protocols", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Bridge);
            var tracker = new LocationService();
            var sensor = new GeoLocationSensor(tracker, protocols[ProtocolIds.BuiltIn]);
            await tracker.StartTrackingAsync();

            await sensor.HandlePanelResponse(new ExecPanelCmdCommand("edge", BridgeId) { HwPanelId = "op", CmdName = "shutdown" });
            Assert.False(tracker.IsTracking);
            await sensor.HandlePanelResponse(new ExecPanelCmdCommand("edge", BridgeId) { HwPanelId = "op", CmdName = "restart" });
            Assert.True(tracker.IsTracking);
            await tracker.StopTrackingAsync();
        }

        /// <summary>
        /// The app device's register-receiver command, for the notification listener's notify action:
        /// a notification posted on the phone reaches the edge as the app device's update, carrying
        /// the intent the listener broadcast.
        /// </summary>
        [Fact]
        public async Task PostedNotificationReachesTheEdgeThroughTheAppDevicesReceiver()
        {
            Configure("t1");
            // Its start ends in the protocol enabled event the router refuses (README: what the
            // unrestored strings stop); the handler thread its receivers run on is made before.
            Assert.NotNull(ConfigureProtocol(ProtocolIds.App));
            var protocols = (ConcurrentDictionary<string, ProtocolBase>)typeof(ProtocolBridge).GetField("protocols", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Host.Bridge);
            var device = await protocols[ProtocolIds.App].AddDevice("app-1", null);
            await device.StartDeviceAsync();
            var register = new ExecPanelProtocolCmdCommand("edge", BridgeId)
            {
                CmdName = ResourceStrings.Lookup(36598),
                CmdParams = new JObject { [ResourceStrings.Lookup(9077)] = new JObject { ["Actions"] = new JArray(global::LanriLio.Constants.Android.ACTION_NLS_NOTIFY) } },
            };
            Assert.Null((await device.HandlePanelResponse(register)).Error);

            new global::NotificationListenerService().OnNotificationPosted(new StatusBarNotification("com.example.chat", 7, new Android.App.Notification { Title = "Hi" }));

            var data = ResourceStrings.Lookup(6174);
            var update = Receive(m => (string)m["type"] == ResourceStrings.Lookup(6796) && (string)m[data]?["data"]?[data]?["Action"] == global::LanriLio.Constants.Android.ACTION_NLS_NOTIFY)[data]["data"];
            Assert.Equal("item", (string)update["protocolName"]);
            Assert.Equal(global::LanriLio.Constants.Android.EXTRA_NLS_NOTIFICATION, (string)update[data]["Extras"]["Bundle.extras"][0]["key"]);
        }
    }
}
