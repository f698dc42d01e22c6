using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Home's Connectivity tab and the Hue hub's screen, run as the example runs them against the cloud stand-in, which
    /// answers for the phone's own bridge (its session is the app's) and a remote bridge too old to configure.
    /// </summary>
    [Collection("AppContext")]
    public class ConnectivityTests : PhoneRun
    {
        public ConnectivityTests()
        {
            // The same hue object goes into the home map and the getProtocolInfo answer, so both
            // start with hub1 selected and hub2 inactive; hub2 is the second radio button the
            // configure dialog offers.
            var hue = JObject.Parse("{'status': 'enabled', 'controllers': {'hub1': {'name': 'Hall Hub', 'status': 'active'}, 'hub2': {'name': 'Attic Hub', 'status': 'inactive'}}, 'config': {'controllerId': 'hub1'}}");
            Data["homeMap"]["bridges"][0]["protocols"] = new JObject { ["com.dalvadex.bluetoothgatt"] = JObject.Parse("{'status': 'disabled'}"), ["com.dalvadex.hue"] = hue };
            ((JArray)Data["homeMap"]["bridges"]).Add(JObject.Parse("{'name': 'Cabin', 'ownerName': 'sample', 'apiVersion': 2, 'connected': true, 'sessionId': 7}"));
            Data["ws:getProtocolInfo"] = new JObject { ["result"] = new JObject { ["com.dalvadex.hue"] = hue } };
            // The configure answer switches controllerId to hub2, which is why the screen shows
            // "Attic Hub" after the dialog is confirmed.
            Data["ws:configureProtocol"] = JObject.Parse("{'result': {'status': 'enabled', 'controllers': {'hub2': {'name': 'Attic Hub', 'status': 'active'}}, 'config': {'controllerId': 'hub2'}}}");
            // The first device is marked ownedByYou and gives the permit status the hub screen
            // shows; the second, with hwId hue 2, is the one removed at index 1.
            Data["ws:startReportControllerDevices"] = JObject.Parse(@"{'events': [{'data': {'type': 'controllerDeviceAddedEvent', 'devices': [
                {'discoveryId': 'h1', 'hwId': {'hue': 1}, 'displayName': 'Hall Lamp', 'ownershipStatus': 'ownedByYou'}, {'discoveryId': 'h2', 'hwId': {'hue': 2}, 'displayName': 'Desk Lamp'}]}}]}");
            // Pairing answers with a third device, which is what the pairing tap expects to
            // appear.
            Data["ws:startPairing"] = JObject.Parse("{'events': [{'data': {'type': 'controllerDeviceAddedEvent', 'devices': [{'discoveryId': 'h3', 'hwId': {'hue': 3}, 'displayName': 'New Bulb'}]}}]}");
            // Every test starts from Home after a successful login.
            Assert.StartsWith("== MainActivity", LogIn());
        }

        [Fact]
        public void ListsTheBridgesProtocolsAndConfiguresHueOnThePickedHubAndEnablesBluetooth()
        {
            var tab = Phone.Run("tab 3");
            // The disabled overlay comes from the Bluetooth protocol, whose status is disabled in
            // the seed.
            Assert.Contains("#status_overlay \"connProtocolStatusDisabled\"", tab);
            Assert.Contains("#controllerName \"Hall Hub\"", tab);
            Assert.Contains("-- snackbar \"connPageStatusUpdateNeededMore\"", Phone.Run("tap updateInfoButton"));

            // Index 1 is the Hue protocol and index 0 the Bluetooth one, as the configureProtocol
            // requests below show.
            Phone.Run("tap configureBtn 1");
            Assert.Contains("RadioButton \"Attic Hub\" [ ]", Phone.Run("show"));
            Phone.Run("tap RadioButton 1");
            // -1 is the dialog's positive button, which confirms the picked hub.
            Phone.Run("button -1");
            Assert.Contains("#controllerName \"Attic Hub\"", Phone.Run("show"));
            Assert.Contains("\"type\":\"configureProtocol\",\"bridge\":\"Phone\",\"protocolId\":\"com.dalvadex.hue\",\"config\":{\"controllerId\":\"hub2\"}", Log());

            Phone.Run("tap configureBtn 0");
            Assert.DoesNotContain("\"connProtocolStatusDisabled\"", Phone.Run("show"));
            Assert.Contains("\"protocolId\":\"com.dalvadex.bluetoothgatt\",\"config\":{}", Log());
        }

        [Fact]
        public void TheHubScreenListsThePushedDevicesPairsAndRemoves()
        {
            Phone.Run("tab 3");
            var hub = Phone.Run("tap settingsButton");
            Assert.Contains("#deviceName \"Hall Lamp\"", hub);
            Assert.Contains("#deviceStatus \"mcdCurrentUserHasPermit\"", hub);

            Assert.Contains("#deviceName \"New Bulb\"", Phone.Run("tap pairing_btn"));
            Assert.Contains("\"type\":\"startPairing\",\"bridge\":\"Phone\",\"protocolId\":\"com.dalvadex.hue\"", Log());
            // Index 1 is Desk Lamp; the positive button confirms, and the unpair request carries
            // its hwId.
            Phone.Run("tap removeHue 1");
            Assert.DoesNotContain("\"Desk Lamp\"", Phone.Run("button -1"));
            Assert.Contains("\"type\":\"unpairDevice\",\"bridge\":\"Phone\",\"hwId\":{\"hue\":2}", Log());
            Assert.Contains("#pairingInstruction1 \"mcdHueInstruction1\"", Phone.Run("tab 1"));
        }

        [Fact]
        public void ThePhoneBridgesProtocolsMayBeDisabledFromItsFirstUpdate()
        {
            // Builds the view model straight from the data model, with no screen involved.
            var bridge = new BridgeVM(AppContext.DataModel.GetHomeBridgeList().Single(b => b.Name == "Phone"));

            Assert.All(bridge.Protocols, p => Assert.True(p.IsLocal));
            Assert.True(bridge.Protocols.Single(p => p.IsHue).AllowEnableDisable);
        }

        [Fact]
        public void AnOfflinePhoneBridgeOffersTheRestartWhichEndsTheApp()
        {
            // Set before Relaunch so that the relaunched app finds the Phone bridge offline.
            Data["homeMap"]["bridges"][0]["connected"] = false;
            Relaunch();
            Phone.Run("show");

            Assert.Contains("#connectedTextView \"connPageStatusOffline\"", Phone.Run("tab 3"));
            // The restart tap ends the app, so no activity is left on screen.
            Assert.StartsWith("== (no activity)", Phone.Run("tap restartButton"));
        }
    }
}
