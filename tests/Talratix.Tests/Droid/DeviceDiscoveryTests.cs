using System;
using System.IO;
using Android.App;
using Android.OS;
using AndroidHost;
using Cloud;
using Newtonsoft.Json.Linq;
using Talratix.Droid.Interfaces;
using Talratix.Droid.Utils;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Adding a device, run as the example runs it against the cloud stand-in: an app's device slot starts discovery for
    /// a LAN device that needs a bridge and its config, the scan's pushed device, the link and its success, and the
    /// cloud's refusals of the link.
    /// </summary>
    [Collection("AppContext")]
    public class DeviceDiscoveryTests : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly JObject data;
        readonly CloudServer cloud;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "talratix-ddi-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone = new Phone();

        public DeviceDiscoveryTests()
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")))
                dir = dir.Parent;
            data = JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")));
            data["homeMap"]["bridges"][0]["protocols"] = JObject.Parse("{'com.dalvadex.lan': {'status': 'enabled'}}");
            data["Showroom/GetDeviceDetail"] = JObject.Parse(@"{'name': 'Plug', 'protocolId': 'com.dalvadex.lan', 'apiVersion': 3, 'relatedApps': {},
                'attrs': {'autoDiscoverable': false, 'configService': 'setup'}, 'softPanel': {'setup': {'pVars': {'host': {'type': 'string'}}}},
                'versionHistory': [{'version': '1.2.0', 'releaseStatus': 'production', 'releaseDate': 0, 'author': {'username': 'maker'}}]}");
            data["ws:startDiscovery"] = JObject.Parse(@"{'events': [{'data': {'type': 'deviceDiscoveredEvent', 'devices': [{'discoveryId': 'd1',
                'protocolId': 'com.dalvadex.lan', 'displayName': 'Plug 1', 'hwId': {'mac': 'aa'}, 'softDevices': [{'name': 'Plug', 'publicVersion': {'version': '1.2.0'}, 'vettingVersion': {'version': '1.3.0'}}]}]}}]}");
            cloud = new CloudServer(data, log);
            var cloudUri = cloud.Start(0);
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

        /// <summary>The call of an add button (an app's device slot's by default), then the bridge, its config and the
        /// scan's device, up to the screen after the scan.</summary>
        string ScanAndPick(DdiScanSource source = DdiScanSource.Store)
        {
            new Handler(Looper.MainLooper).Post(() => UiUtil.StartDeviceDiscovery(ActivityHost.Current, (IFragmentController)ActivityHost.Current, "Plug", "production", source));
            Assert.Contains("#bridge_name", phone.Run("show"));
            phone.Run("menu DeviceDiscoverySelectBridge");
            Assert.Contains("-- snackbar \"dccPleaseFillInConfig\"", phone.Run("menu menu_next"));
            phone.Run("type soft_panel_input_edit_text 10.0.0.9");
            Assert.Contains("#device_discover_scan_list_content_tv \"Plug 1\"", phone.Run("menu menu_next"));
            Assert.Contains("\"type\":\"startDiscovery\",\"bridge\":\"Phone\",\"withDebugEvents\":true,\"softDevice\":\"Plug\",\"softDeviceVer\":\"1.2.0\",\"config\":{\"softPanel\":{\"setup\":{\"pVars\":{\"host\":\"10.0.0.9\"}}}}", Log());
            return phone.Run("tap device_discover_scan_list_content_btn 0");
        }

        [Fact]
        public void AddsTheScannedDeviceAfterANameClashAndHomeComesForwardOnTheMessagesTab()
        {
            Assert.Contains("title \"ddiAddDeviceTitle\"", ScanAndPick());
            phone.Run("type editText Bedside plug");
            data["Home/AddDevice"] = JObject.Parse("{'status': 409, 'body': {'name': 'NameAlreadyExists'}}");
            Assert.Contains("-- snackbar \"errorNameExists\"", phone.Run("menu action_done"));

            data.Remove("Home/AddDevice");
            phone.Run("show");
            phone.Run("menu action_done");

            Assert.Contains("#ddi_linked_header \"ddiSuccessHeaderDeviceAdded\"", phone.Run("show"));
            Assert.Contains("POST /v3/Home/AddDevice {\"name\":\"Bedside plug\",\"hwId\":{\"mac\":\"aa\"},\"softDeviceName\":\"Plug\",\"version\":\"1.2.0\"", Log());
            // The dashboard message brought Home forward, on the tab it names, under the success screen.
            Assert.Contains("3 \"dshConnectivityTab\"*", phone.Run("back"));
        }

        [Fact]
        public void AnOwnedDeviceShowsAnErrorAndTheNextLinkRequestsAccess()
        {
            ScanAndPick();
            phone.Run("type editText Bedside plug");
            data["Home/AddDevice"] = JObject.Parse("{'status': 409, 'body': {'name': 'DeviceOwned'}}");
            Assert.Contains("-- snackbar \"utilGenericErrorSummary\"", phone.Run("menu action_done"));
            phone.Run("show");
            phone.Run("menu action_done");

            Assert.Contains("POST /v3/Home/RequestShareDevice {\"hwId\":{\"mac\":\"aa\"}}", Log());
            Assert.Single(Log().Split('\n'), l => l.StartsWith("POST /v3/Home/AddDevice"));
        }

        [Fact]
        public void FromHomesDevicesTheUserPicksTheSoftDeviceAndOneOfItsVersions()
        {
            Assert.Contains("#device_discovery_soft_device_list_content_tv \"Plug\"", ScanAndPick(DdiScanSource.HomeDevices));
            var versions = phone.Run("menu ddi_next_action");
            Assert.DoesNotContain("#deviceDiscoveryVersionPrivateParent", versions);
            Assert.Contains("#deviceDiscoveryVersionVettingParent", versions);

            phone.Run("tap deviceDiscoveryVersionVettingParent");
            phone.Run("menu progressNext");
            phone.Run("type editText Porch plug");
            phone.Run("menu action_done");

            Assert.Contains("POST /v3/Home/AddDevice {\"name\":\"Porch plug\",\"hwId\":{\"mac\":\"aa\"},\"softDeviceName\":\"Plug\",\"version\":\"1.3.0\"", Log());
            Assert.Contains("1 \"dshDevicesTab\"*", phone.Run("tap btn_devices"));
        }
    }
}
