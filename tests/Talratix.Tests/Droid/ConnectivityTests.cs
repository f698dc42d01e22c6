using System;
using System.IO;
using Android.App;
using AndroidHost;
using Cloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Home's Connectivity tab and the Hue hub's screen, run as the example runs them against the cloud stand-in, which
    /// answers for the phone's own bridge (its session is the app's) and a remote bridge too old to configure.
    /// </summary>
    [Collection("AppContext")]
    public class ConnectivityTests : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly JObject data;
        readonly CloudServer cloud;
        readonly string cloudUri, dataDir = Path.Combine(Path.GetTempPath(), "talratix-conn-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone = new Phone();

        public ConnectivityTests()
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")))
                dir = dir.Parent;
            data = JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")));
            var hue = JObject.Parse("{'status': 'enabled', 'controllers': {'hub1': {'name': 'Hall Hub', 'status': 'active'}, 'hub2': {'name': 'Attic Hub', 'status': 'inactive'}}, 'config': {'controllerId': 'hub1'}}");
            data["homeMap"]["bridges"][0]["protocols"] = new JObject { ["com.dalvadex.bluetoothgatt"] = JObject.Parse("{'status': 'disabled'}"), ["com.dalvadex.hue"] = hue };
            ((JArray)data["homeMap"]["bridges"]).Add(JObject.Parse("{'name': 'Cabin', 'ownerName': 'sample', 'apiVersion': 2, 'connected': true, 'sessionId': 7}"));
            data["ws:getProtocolInfo"] = new JObject { ["result"] = new JObject { ["com.dalvadex.hue"] = hue } };
            data["ws:configureProtocol"] = JObject.Parse("{'result': {'status': 'enabled', 'controllers': {'hub2': {'name': 'Attic Hub', 'status': 'active'}}, 'config': {'controllerId': 'hub2'}}}");
            data["ws:startReportControllerDevices"] = JObject.Parse(@"{'events': [{'data': {'type': 'controllerDeviceAddedEvent', 'devices': [
                {'discoveryId': 'h1', 'hwId': {'hue': 1}, 'displayName': 'Hall Lamp', 'ownershipStatus': 'ownedByYou'}, {'discoveryId': 'h2', 'hwId': {'hue': 2}, 'displayName': 'Desk Lamp'}]}}]}");
            data["ws:startPairing"] = JObject.Parse("{'events': [{'data': {'type': 'controllerDeviceAddedEvent', 'devices': [{'discoveryId': 'h3', 'hwId': {'hue': 3}, 'displayName': 'New Bulb'}]}}]}");
            cloud = new CloudServer(data, log);
            cloudUri = cloud.Start(0);
            Host.Killed = Host.EndApp;
            phone.Start(cloudUri, dataDir);
            phone.Run("tap esv_actionbutton");
            phone.Run("type editEmail sample@example.org");
            phone.Run("tap loginButton");
            phone.Run("type editPassword x");
            Assert.StartsWith("== MainActivity", phone.Run("tap loginButton"));
        }

        public void Dispose()
        {
            Host.EndApp();
            cloud.Dispose();
            Directory.Delete(dataDir, true);
        }

        string Log() { lock (log) return log.ToString(); }

        [Fact]
        public void ListsTheBridgesProtocolsAndConfiguresHueOnThePickedHubAndEnablesBluetooth()
        {
            var tab = phone.Run("tab 3");
            Assert.Contains("#status_overlay \"connProtocolStatusDisabled\"", tab);
            Assert.Contains("#controllerName \"Hall Hub\"", tab);
            Assert.Contains("-- snackbar \"connPageStatusUpdateNeededMore\"", phone.Run("tap updateInfoButton"));

            phone.Run("tap configureBtn 1");
            Assert.Contains("RadioButton \"Attic Hub\" [ ]", phone.Run("show"));
            phone.Run("tap RadioButton 1");
            phone.Run("button -1");
            Assert.Contains("#controllerName \"Attic Hub\"", phone.Run("show"));
            Assert.Contains("\"type\":\"configureProtocol\",\"bridge\":\"Phone\",\"protocolId\":\"com.dalvadex.hue\",\"config\":{\"controllerId\":\"hub2\"}", Log());

            phone.Run("tap configureBtn 0");
            Assert.DoesNotContain("\"connProtocolStatusDisabled\"", phone.Run("show"));
            Assert.Contains("\"protocolId\":\"com.dalvadex.bluetoothgatt\",\"config\":{}", Log());
        }

        [Fact]
        public void TheHubScreenListsThePushedDevicesPairsAndRemoves()
        {
            phone.Run("tab 3");
            var hub = phone.Run("tap settingsButton");
            Assert.Contains("#deviceName \"Hall Lamp\"", hub);
            Assert.Contains("#deviceStatus \"mcdCurrentUserHasPermit\"", hub);

            Assert.Contains("#deviceName \"New Bulb\"", phone.Run("tap pairing_btn"));
            Assert.Contains("\"type\":\"startPairing\",\"bridge\":\"Phone\",\"protocolId\":\"com.dalvadex.hue\"", Log());
            phone.Run("tap removeHue 1");
            Assert.DoesNotContain("\"Desk Lamp\"", phone.Run("button -1"));
            Assert.Contains("\"type\":\"unpairDevice\",\"bridge\":\"Phone\",\"hwId\":{\"hue\":2}", Log());
            Assert.Contains("#pairingInstruction1 \"mcdHueInstruction1\"", phone.Run("tab 1"));
        }

        [Fact]
        public void AnOfflinePhoneBridgeOffersTheRestartWhichEndsTheApp()
        {
            data["homeMap"]["bridges"][0]["connected"] = false;
            phone.Start(cloudUri, dataDir);
            phone.Run("show");

            Assert.Contains("#connectedTextView \"connPageStatusOffline\"", phone.Run("tab 3"));
            Assert.StartsWith("== (no activity)", phone.Run("tap restartButton"));
        }
    }
}
