using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// App detail, opened from Home's list: the start/stop switch, the dashboard, the panel,
    /// devices, IO mapping, values, activity and sharing tabs, and the app's settings.
    /// </summary>
    [Collection("AppContext")]
    public class AppDetailTests : DetailRun
    {
        /// <summary>
        /// Opens the first app card on Home.
        /// </summary>
        string OpenApp() => Phone.Run("tap card_view 0");

        /// <summary>Pushes the home map's app with another status (and health).</summary>
        void PushAppStatus(string status, string health)
        {
            // Cloned so the pushed model does not change the stored home map that later pushes
            // start from.
            var app = (JObject)Data["homeMap"]["apps"][0].DeepClone();
            app["status"] = new JObject { ["value"] = status };
            app["health"] = new JObject { ["value"] = health };
            app["nameType"] = "app";
            // The update is sent under the app's current name, with the new status and health in
            // the model.
            Push(new JObject { ["data"] = new JObject { ["type"] = "homeMapUpdate", ["name"] = "NightLight", ["model"] = app } }.ToString());
        }

        [Fact]
        public void StartStopSwitchSendsStartAndStopAndFollowsTheHomeMapUpdates()
        {
            Assert.Contains("(DAppStartStopSwitch Switch #cs_toggle [ ])", OpenApp());

            Phone.Run("check cs_toggle");
            Assert.Contains("\"type\":\"startApp\"", Sent("startApp"));
            // Starting the app opens the connecting dialog. It must close once status reaches
            // started.
            ShowUntil("-- dialog AlertDialog title \"adpConnectingDevicesDialogTitle\"");
            PushAppStatus("starting", "ready");
            PushAppStatus("started", "running");
            // Waits until no dialog remains, rather than for a fixed text.
            var started = ShowUntil(s => !s.Contains("-- dialog"));
            Assert.Contains("#cs_toggle [x])", started);
            Assert.DoesNotContain("-- dialog", started);

            // A second check turns the switch off, so stopApp is sent.
            Phone.Run("check cs_toggle");
            Assert.Contains("\"type\":\"stopApp\"", Sent("stopApp"));
            PushAppStatus("stopping", "running");
            PushAppStatus("stopped", "ready");
            Assert.Contains("#cs_toggle [ ])", ShowUntil("#cs_toggle [ ])"));
        }

        [Fact]
        public void DashboardWidgetsSendTheirCommandsAndShowTheValuesPushed()
        {
            OpenApp();
            Assert.Contains("TabLayout #tabs tabs 0 \"Main\"* | 1 \"Camera\"", ShowUntil("1 \"Camera\""));
            Assert.Contains("TextView \"21.5\"", ShowUntil("TextView \"21.5\""));
            PushAppStatus("started", "running");
            // Widgets are used only after the app shows as started.
            ShowUntil("#cs_toggle [x])");

            Phone.Run("check ToggleSwitchView");
            // This widget sends "1" as a string. The panel button sends 1 as a number.
            Assert.Contains("\"appVarValues\":[[\"dusk\",\"1\"]]", Sent("setAppVarsCommand"));
            Phone.Run("tap Button");
            Assert.Contains("\"commandId\":\"blink\",\"commandArgs\":[[\"times\",2]]", Sent("execSoftPanelCmdCommand"));

            // Each pVarValues entry holds a device, a variable, a value and a timestamp. Here temp
            // becomes 23.
            Push("{'src':'Lamp','srcOwnerName':'sample','data':{'type':'softPanelPVarUpdatesEvent','connectionId':1,'pVarValues':[['light','temp',23,1800000000000]]}}");
            Assert.Contains("TextView \"23\"", ShowUntil("TextView \"23\""));
        }

        [Fact]
        public void PanelDevicesActivityAndSharingTabsShowTheAppAndSendWhatIsTapped()
        {
            OpenApp();
            PushAppStatus("started", "running");
            ShowUntil("#cs_toggle [x])");
            Phone.Run("tab 1");
            Phone.Run("tap button_buttonUp");
            Assert.Contains("\"appVarValues\":[[\"up\",1]]", Sent("setAppVarsCommand"));

            var devices = Phone.Run("tab 2");
            Assert.Contains("#bindingDeviceName \"lamp\"", devices);
            Assert.Contains("#selectionText \"Lamp\"", devices);
            Assert.Contains("#description_text \"actAppStarted\"", Phone.Run("tab 4"));

            Phone.Run("tab 5");
            Phone.Run("tap add_share_btn");
            Phone.Run("type email_input pal@example.org");
            Phone.Run("menu shareToCircle");
            // The "@" in the email is percent-encoded as %40.
            Assert.Contains("POST /v3/Home/ShareApp?name=NightLight&email=pal%40example.org", Sent("ShareApp"));
            Assert.Contains("-- snackbar \"settingsCircleShareSuccessful\"", ShowUntil("settingsCircleShareSuccessful"));
        }

        [Fact]
        public void IoMappingEditorSavesTheTypedNotificationFilter()
        {
            OpenApp();
            var mappings = Phone.Run("tab 3");
            Assert.Contains("#mappingDetails \"adpTriggerWhenNotificationLabel\"", mappings);
            Assert.Contains("#mappingDetails \"adpSendEmailLabel\"", mappings);

            Assert.Contains("#et_appName \"Mail\"", Phone.Run("tap mappingEditButton 0"));
            Phone.Run("type et_appName Calendar");
            Phone.Run("check cb_use_title");
            Phone.Run("type et_title Meeting");
            Phone.Run("menu save");
            Assert.Contains("\"appName\":\"Calendar\",\"notificationTitle\":\"Meeting\"", Sent("CustomizeAppInterface"));
        }

        /// <summary>Opens the app with no control panel or mapper, the given customizable values, and their values pushed on open.</summary>
        void OpenAppWithValues(string customizableValues, string appVarValues)
        {
            var detail = (JObject)Data["Home/GetHomeAppDetail"];
            // With the mapper and the control panel removed, the values tab sits at index 1.
            detail.Remove("mapperDef");
            detail.Remove("appInterfaceDef");
            detail["customizableValues"] = JArray.Parse(customizableValues);
            // Json.NET accepts the single-quoted JSON. These events are pushed when the app opens.
            Data["ws:openApp"] = JObject.Parse("{'events':[{'src':'NightLight','data':{'type':'appVarValuesEvent','appVarValues':" + appVarValues + "}}]}");
            OpenApp();
        }

        [Fact]
        public void ValuesTabSetsAValueAndShowsTheAppVarUpdated()
        {
            OpenAppWithValues("[{'name':'greeting','desc':'What it says'},{'name':'city'}]", "[['greeting','hello',1700000000000],['city','Oslo',1700000000000]]");
            Run("tab 1", "#pvarCollapsedValueTV \"hello\"");

            Assert.Contains("#pvarExpandedDescriptionTV \"What it says\"", Phone.Run("tap collapseSoftPanelLinearLayout 0"));
            Phone.Run("type soft_panel_input_edit_text good evening");
            Phone.Run("tap save_button");
            Assert.Contains("\"appVarValues\":[[\"greeting\",\"good evening\"]]", Sent("setAppVarsCommand"));

            // Its timestamp is later than the one pushed on open.
            Push("{'src':'NightLight','srcOwnerName':'sample','data':{'type':'appVarUpdated','appVar':'city','value':'Bergen','timestamp':1800000000000}}");
            Assert.Contains("#pvarCollapsedValueTV \"Bergen\"", ShowUntil("\"Bergen\""));
        }

        [Fact]
        public void ValuesTabFollowsTheAppVarsAfterTheAppIsRenamed()
        {
            OpenAppWithValues("[{'name':'city'}]", "[['city','Oslo',1700000000000]]");
            Run("tab 1", "#pvarCollapsedValueTV \"Oslo\"");

            var app = (JObject)Data["homeMap"]["apps"][0].DeepClone();
            app["name"] = "DuskLight";
            app["nameType"] = "app";
            // The rename is pushed under the old name, NightLight.
            Push(new JObject { ["data"] = new JObject { ["type"] = "homeMapUpdate", ["name"] = "NightLight", ["model"] = app } }.ToString());
            // An update from the new name must still reach the values tab.
            Push("{'src':'DuskLight','srcOwnerName':'sample','data':{'type':'appVarUpdated','appVar':'city','value':'Bergen','timestamp':1800000000000}}");
            Assert.Contains("#pvarCollapsedValueTV \"Bergen\"", ShowUntil("\"Bergen\""));
        }

        [Fact]
        public void SettingsRenameNotificationsAndVersionUpdate()
        {
            OpenApp();
            Assert.Contains("#versionLabel \"adsVersionUpdateAvailable\"", Phone.Run("menu menu_appdetail_settings"));

            Phone.Run("tap nameBtn");
            // Typing nothing clears the field and shows the empty-name error.
            Assert.Contains("error \"validationNameNotEmpty\"", Phone.Run("type event_title_entry"));
            Phone.Run("type event_title_entry DuskLight");
            var renamed = Phone.Run("tap action_btn");
            Assert.Contains("POST /v3/Home/RenameApp?name=NightLight&newName=DuskLight", Log());
            Assert.Contains("-- snackbar \"adpAppRenameSuccess\"", renamed);
            // The rename dialog must be closed after success.
            Assert.DoesNotContain("-- dialog", renamed);

            // Reopened so the settings show the renamed app.
            OpenApp();
            Phone.Run("menu menu_appdetail_settings");
            Phone.Run("tap appNotificationView");
            Phone.Run("check cs_toggle");
            // Turning the switch off sends emailAlerts false.
            Assert.Contains("{\"emailAlerts\":false,", Sent("ChangeAppNotifications"));

            Phone.Run("back");
            Assert.Contains("#changelog_text \"Dimmer\"", Phone.Run("tap versionView"));
            Phone.Run("tap update_btn");
            // Updates to the version the version view offers.
            Assert.Contains("POST /v3/Home/ChangeAppVersion?name=NightLight&version=1.1.0", Sent("ChangeAppVersion"));
        }
    }
}
