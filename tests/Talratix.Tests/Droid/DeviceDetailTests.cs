using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Device detail, opened from Home's device list: the controls (soft panel items), activity and share tabs, and the
    /// settings pages (notifications, version, configuration, rename, reset).
    /// </summary>
    [Collection("AppContext")]
    public class DeviceDetailTests : DetailRun
    {
        string OpenLamp()
        {
            Run("tab 1");
            ScreenWith("#title \"Lamp\"");
            Run("tap card_view 0");
            return ScreenWith("ddTabHeaderDashboard");
        }

        [Fact]
        public void ControlsSetAVariableRunACommandAndShowTheUpdatesPushed()
        {
            OpenLamp();
            Assert.Contains("#pvarCollapsedValueTV \"40 %\"", ScreenWith("\"40 %\""));
            Assert.Contains("RPvarItemView", Run("show"));

            Assert.Contains("#number_input_edit_text \"40\"", Run("tap collapseSoftPanelLinearLayout 0"));
            var outOfRange = Run("type number_input_edit_text 150");
            Assert.Contains("#error_text \"splInvalidNumberRange\"", outOfRange);
            Assert.Contains("#save_button (disabled)", outOfRange);
            Run("type number_input_edit_text 75");
            Run("tap save_button");
            Assert.Contains("\"pVarValues\":[[\"light\",\"level\",75]]", Sent("setSoftPanelPVarsCommand"));
            ScreenWhere(s => !s.Contains("-- dialog"));
            Run("tap closeButton");

            Push("{'src':'Lamp','srcOwnerName':'sample','data':{'type':'softPanelPVarUpdatesEvent','connectionId':1,'pVarValues':[['light','level',80,1800000000000]]}}");
            Assert.Contains("#pvarCollapsedValueTV \"80 %\"", ScreenWith("\"80 %\""));

            Assert.Contains("#triggerButton", Run("tap collapseSoftPanelLinearLayout 2"));
            Run("type number_input_edit_text 3");
            Run("tap triggerButton");
            Assert.Contains("\"commandId\":\"blink\",\"commandArgs\":[[\"times\",3]]", Sent("execSoftPanelCmdCommand"));
            Assert.Contains("#commandResultValue \"blinked\"", ScreenWith("\"blinked\""));
        }

        [Fact]
        public void ActivityAndShareTabsShowTheDeviceAndShareWithACircleUser()
        {
            OpenLamp();
            Assert.Contains("#description_text \"actDeviceAdded\"", Run("tab 1"));

            Run("tab 2");
            Assert.Contains("#circleName \"Friend\"", Run("tap add_share_btn"));
            Run("tap circle_rv 0");
            Run("menu shareToCircle");
            Assert.Contains("POST /v3/Home/ShareDevice?name=Lamp&username=friend", Sent("ShareDevice"));
            Assert.Contains("== MainActivity title \"Lamp\"", ScreenWith("title \"Lamp\""));
        }

        [Fact]
        public void SettingsNotificationsVersionConfigurationAndRename()
        {
            OpenLamp();
            Run("menu menu_action_device_settings");
            Run("tap notification_parent_section");
            Run("check cs_toggle");
            Assert.Contains("\"emailAlerts\":true", Sent("ChangeDeviceNotifications"));
            Assert.Contains("title \"ddsPageTitle\"", Run("back"));

            Run("tap version_section");
            Assert.Contains("#changelog_text \"Faster\"", Run("tap version_picker 0"));
            Run("tap update_btn");
            Assert.Contains("POST /v3/Home/ChangeDeviceVersion?name=Lamp&version=1.1.0", Sent("ChangeDeviceVersion"));
            ScreenWhere(s => !s.Contains("-- dialog"));
            Run("back");

            Assert.Contains("#soft_panel_input_edit_text \"study\"", Run("tap configuration_parent_section"));
            Run("type soft_panel_input_edit_text kitchen");
            Run("tap deviceSettingsConfigurationUpdateBtn");
            Assert.Contains("\"pVarValues\":[[\"setup\",\"room\",\"kitchen\"]]", Sent("setSoftPanelPVarsCommand"));
            ScreenWhere(s => !s.Contains("-- dialog"));
            Run("back");

            Run("tap edit_button");
            Run("tap action_btn");
            Assert.Contains("error \"validationNameNotEmpty\"", Run("type event_title_entry"));
            Run("type event_title_entry DeskLamp");
            Assert.Contains("-- snackbar \"ddDeviceRenameSuccess\"", Run("tap action_btn"));
            Assert.Contains("POST /v3/Home/RenameDevice?name=Lamp&newName=DeskLamp", Log());
        }

        [Fact]
        public void AFailedResetShowsTheResetsOwnError()
        {
            Data["Home/ResetDevice"] = JObject.Parse("{'status':409,'body':{'name':'DeviceOffline'}}");
            OpenLamp();
            Run("menu menu_action_device_settings");
            Run("tap reset_button");
            Run("button -1");
            Assert.Contains("POST /v3/Home/ResetDevice?name=Lamp&ownerName=sample", Log());
            Assert.Contains("-- snackbar \"errorDefault\"", ScreenWith("-- snackbar"));
        }
    }
}
