using Android.App;
using Android.OS;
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
    public class DeviceDiscoveryTests : PhoneRun
    {
        public DeviceDiscoveryTests()
        {
            // The phone bridge offers only the LAN protocol, the same as Plug's protocolId.
            Data["homeMap"]["bridges"][0]["protocols"] = JObject.Parse("{'com.dalvadex.lan': {'status': 'enabled'}}");
            // Plug is not auto-discoverable, and its 'setup' service has a host variable, so a
            // config is asked for before the scan. 1.2.0 is the only release.
            Data["Showroom/GetDeviceDetail"] = JObject.Parse(@"{'name': 'Plug', 'protocolId': 'com.dalvadex.lan', 'apiVersion': 3, 'relatedApps': {},
                'attrs': {'autoDiscoverable': false, 'configService': 'setup'}, 'softPanel': {'setup': {'pVars': {'host': {'type': 'string'}}}},
                'versionHistory': [{'version': '1.2.0', 'releaseStatus': 'production', 'releaseDate': 0, 'author': {'username': 'maker'}}]}");
            // The scanned Plug offers public 1.2.0 and vetting 1.3.0. The HomeDevices test picks
            // the vetting one.
            Data["ws:startDiscovery"] = JObject.Parse(@"{'events': [{'data': {'type': 'deviceDiscoveredEvent', 'devices': [{'discoveryId': 'd1',
                'protocolId': 'com.dalvadex.lan', 'displayName': 'Plug 1', 'hwId': {'mac': 'aa'}, 'softDevices': [{'name': 'Plug', 'publicVersion': {'version': '1.2.0'}, 'vettingVersion': {'version': '1.3.0'}}]}]}}]}");
            // The app's 'plug' link names no device, which gives the slot its add button.
            Data["Home/GetHomeAppDetail"] = JObject.Parse("{'name': 'NightLight', 'owner': {'username': 'sample'}, 'deviceLinks': [{'linkName': 'plug', 'softDeviceName': 'Plug', 'releaseStatus': 'production'}]}");
            Assert.StartsWith("== MainActivity", LogIn());
        }

        /// <summary>The add button of the app's unlinked device slot, reached from Home's app card (or the call of another
        /// source's add button), then the bridge, its config and the scan's device, up to the screen after the scan.</summary>
        string ScanAndPick(DdiScanSource? source = null)
        {
            // With no source, discovery starts from the app slot's button. Any other source is
            // started as its button would start it, posted to the main looper because views may
            // only be touched on the UI thread.
            if (source == null)
            {
                Run("tap button_link", "#unlinkedAddDeviceBtn");
                Phone.Run("tap unlinkedAddDeviceBtn");
            }
            else
                new Handler(Looper.MainLooper).Post(() => UiUtil.StartDeviceDiscovery(ActivityHost.Current, (IFragmentController)ActivityHost.Current, "Plug", "production", source.Value));
            Assert.Contains("#bridge_name", Phone.Run("show"));
            Phone.Run("menu DeviceDiscoverySelectBridge");
            // Going on without the host filled in is refused with a snackbar.
            Assert.Contains("-- snackbar \"dccPleaseFillInConfig\"", Phone.Run("menu menu_next"));
            Phone.Run("type soft_panel_input_edit_text 10.0.0.9");
            Assert.Contains("#device_discover_scan_list_content_tv \"Plug 1\"", Phone.Run("menu menu_next"));
            // The request carries the typed host under softPanel.setup.pVars and the public
            // version 1.2.0.
            Assert.Contains("\"type\":\"startDiscovery\",\"bridge\":\"Phone\",\"withDebugEvents\":true,\"softDevice\":\"Plug\",\"softDeviceVer\":\"1.2.0\",\"config\":{\"softPanel\":{\"setup\":{\"pVars\":{\"host\":\"10.0.0.9\"}}}}", Log());
            return Phone.Run("tap device_discover_scan_list_content_btn 0");
        }

        [Fact]
        public void AddsTheScannedDeviceAfterANameClashAndHomeComesForwardOnTheMessagesTab()
        {
            Assert.Contains("title \"ddiAddDeviceTitle\"", ScanAndPick());
            Phone.Run("type editText Bedside plug");
            // AddDevice fails with this 409 until the entry is removed.
            Data["Home/AddDevice"] = JObject.Parse("{'status': 409, 'body': {'name': 'NameAlreadyExists'}}");
            Assert.Contains("-- snackbar \"errorNameExists\"", Phone.Run("menu action_done"));

            Data.Remove("Home/AddDevice");
            Phone.Run("show");
            Phone.Run("menu action_done");

            Assert.Contains("#ddi_linked_header \"ddiSuccessHeaderDeviceAdded\"", Phone.Run("show"));
            Assert.Contains("POST /v3/Home/AddDevice {\"name\":\"Bedside plug\",\"hwId\":{\"mac\":\"aa\"},\"softDeviceName\":\"Plug\",\"version\":\"1.2.0\"", Log());
            // The dashboard message brought Home forward, on the tab it names, under the success screen.
            Assert.Contains("3 \"dshConnectivityTab\"*", Phone.Run("back"));
        }

        [Fact]
        public void AnOwnedDeviceShowsAnErrorAndTheNextLinkRequestsAccess()
        {
            ScanAndPick();
            Phone.Run("type editText Bedside plug");
            Data["Home/AddDevice"] = JObject.Parse("{'status': 409, 'body': {'name': 'DeviceOwned'}}");
            // After DeviceOwned, the next done asks for access instead of adding again, so
            // AddDevice is posted only once.
            Assert.Contains("-- snackbar \"utilGenericErrorSummary\"", Phone.Run("menu action_done"));
            Phone.Run("show");
            Phone.Run("menu action_done");

            Assert.Contains("POST /v3/Home/RequestShareDevice {\"hwId\":{\"mac\":\"aa\"}}", Log());
            Assert.Single(Requests("POST /v3/Home/AddDevice"));
        }

        [Fact]
        public void FromHomesDevicesTheUserPicksTheSoftDeviceAndOneOfItsVersions()
        {
            Assert.Contains("#device_discovery_soft_device_list_content_tv \"Plug\"", ScanAndPick(DdiScanSource.HomeDevices));
            var versions = Phone.Run("menu ddi_next_action");
            // Only the vetting version is offered, not a private one.
            Assert.DoesNotContain("#deviceDiscoveryVersionPrivateParent", versions);
            Assert.Contains("#deviceDiscoveryVersionVettingParent", versions);

            Phone.Run("tap deviceDiscoveryVersionVettingParent");
            Phone.Run("menu progressNext");
            Phone.Run("type editText Porch plug");
            Phone.Run("menu action_done");

            // 1.3.0 is the vetting version picked above, not the public one.
            Assert.Contains("POST /v3/Home/AddDevice {\"name\":\"Porch plug\",\"hwId\":{\"mac\":\"aa\"},\"softDeviceName\":\"Plug\",\"version\":\"1.3.0\"", Log());
            // btn_devices brings Home forward on the devices tab.
            Assert.Contains("1 \"dshDevicesTab\"*", Phone.Run("tap btn_devices"));
        }
    }
}
