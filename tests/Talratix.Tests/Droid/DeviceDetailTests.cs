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
        /// <summary>
        /// Waits for the Lamp card on the devices tab, then for the detail's dashboard header.
        /// </summary>
        string OpenLamp()
        {
            Run("tab 1", "#title \"Lamp\"");
            return Run("tap card_view 0", "ddTabHeaderDashboard");
        }

        [Fact]
        public void ControlsSetAVariableRunACommandAndShowTheUpdatesPushed()
        {
            OpenLamp();
            // The values come from a pushed event, so the screen is polled until they show.
            Assert.Contains("#pvarCollapsedValueTV \"40 %\"", ShowUntil("\"40 %\""));
            Assert.Contains("RPvarItemView", Phone.Run("show"));

            Assert.Contains("#number_input_edit_text \"40\"", Phone.Run("tap collapseSoftPanelLinearLayout 0"));
            // Text that is not a number is not kept in the field.
            Assert.DoesNotContain("#number_input_edit_text \"lots\"", Phone.Run("type number_input_edit_text lots"));
            // 150 is above the maximum of 100: it is not kept and saving is disabled.
            var outOfRange = Phone.Run("type number_input_edit_text 150");
            Assert.DoesNotContain("#number_input_edit_text \"150\"", outOfRange);
            Assert.Contains("#save_button (disabled)", outOfRange);
            Phone.Run("type number_input_edit_text 75");
            Phone.Run("tap save_button");
            // A set sends [service, pVar, value] with no timestamp.
            Assert.Contains("\"pVarValues\":[[\"light\",\"level\",75]]", Sent("setSoftPanelPVarsCommand"));
            // The save dialog must close before closeButton can be tapped.
            ShowUntil(s => !s.Contains("-- dialog"));
            Phone.Run("tap closeButton");

            // A later update event replaces the shown value: 80 gives "80 %".
            Push("{'src':'Lamp','srcOwnerName':'sample','data':{'type':'softPanelPVarUpdatesEvent','connectionId':1,'pVarValues':[['light','level',80,1800000000000]]}}");
            Assert.Contains("#pvarCollapsedValueTV \"80 %\"", ShowUntil("\"80 %\""));

            Phone.Run("tap collapseSoftPanelLinearLayout 1");
            var readOnly = Phone.Run("tap collapseSoftPanelLinearLayout 1");
            Assert.Contains("#expanded_value_text_view \"21.5\"", readOnly);
            Assert.Contains("#title_and_value \"volts: 230 V\"", readOnly);
            // Any non-empty text passes, so the check does not depend on how the time is
            // formatted.
            Assert.Matches("#timestamp_text_view \"[^\"]+\"", readOnly);

            Assert.Contains("#triggerButton", Phone.Run("tap collapseSoftPanelLinearLayout 1"));
            Phone.Run("type number_input_edit_text 3");
            Phone.Run("tap triggerButton");
            // Command arguments go as [name, value] pairs, with the integer sent as a number.
            Assert.Contains("\"commandId\":\"blink\",\"commandArgs\":[[\"times\",3]]", Sent("execSoftPanelCmdCommand"));
            Assert.Contains("#commandResultValue \"blinked\"", ShowUntil("\"blinked\""));
        }

        [Fact]
        public void ActivityAndShareTabsShowTheDeviceAndShareWithACircleUser()
        {
            OpenLamp();
            Assert.Contains("#description_text \"actDeviceAdded\"", Phone.Run("tab 1"));

            Phone.Run("tab 2");
            Assert.Contains("#circleName \"Friend\"", Phone.Run("tap add_share_btn"));
            Phone.Run("tap circle_rv 0");
            Phone.Run("menu shareToCircle");
            Assert.Contains("POST /v3/Home/ShareDevice?name=Lamp&username=friend", Sent("ShareDevice"));
            Assert.Contains("== MainActivity title \"Lamp\"", ShowUntil("title \"Lamp\""));
        }

        [Fact]
        public void SettingsNotificationsVersionConfigurationAndRename()
        {
            OpenLamp();
            Phone.Run("menu menu_action_device_settings");
            Phone.Run("tap notification_parent_section");
            Phone.Run("check cs_toggle");
            // The toggle turns email alerts on, from the device's false.
            Assert.Contains("\"emailAlerts\":true", Sent("ChangeDeviceNotifications"));
            Assert.Contains("title \"ddsPageTitle\"", Phone.Run("back"));

            Phone.Run("tap version_section");
            // Index 0 is the only available version, 1.1.0, whose changelog reads "Faster".
            Assert.Contains("#changelog_text \"Faster\"", Phone.Run("tap version_picker 0"));
            Phone.Run("tap update_btn");
            Assert.Contains("POST /v3/Home/ChangeDeviceVersion?name=Lamp&version=1.1.0", Sent("ChangeDeviceVersion"));
            ShowUntil(s => !s.Contains("-- dialog"));
            Phone.Run("back");

            // The field opens on the room value "study" pushed by openDevice.
            Assert.Contains("#soft_panel_input_edit_text \"study\"", Phone.Run("tap configuration_parent_section"));
            Phone.Run("type soft_panel_input_edit_text kitchen");
            Phone.Run("tap deviceSettingsConfigurationUpdateBtn");
            Assert.Contains("\"pVarValues\":[[\"setup\",\"room\",\"kitchen\"]]", Sent("setSoftPanelPVarsCommand"));
            ShowUntil(s => !s.Contains("-- dialog"));
            Phone.Run("back");

            Phone.Run("tap edit_button");
            Phone.Run("tap action_btn");
            // Typing nothing into the name field shows the empty-name error.
            Assert.Contains("error \"validationNameNotEmpty\"", Phone.Run("type event_title_entry"));
            Phone.Run("type event_title_entry DeskLamp");
            Assert.Contains("-- snackbar \"ddDeviceRenameSuccess\"", Phone.Run("tap action_btn"));
            Assert.Contains("POST /v3/Home/RenameDevice?name=Lamp&newName=DeskLamp", Log());
        }

        [Fact]
        public void AFailedResetShowsTheResetsOwnError()
        {
            // This 409 answer applies only to the reset. The detail still opens normally.
            Data["Home/ResetDevice"] = JObject.Parse("{'status':409,'body':{'name':'DeviceOffline'}}");
            OpenLamp();
            Phone.Run("menu menu_action_device_settings");
            Phone.Run("tap reset_button");
            Phone.Run("button -1");
            Assert.Contains("POST /v3/Home/ResetDevice?name=Lamp&ownerName=sample", Log());
            Assert.Contains("-- snackbar \"errorDefault\"", ShowUntil("-- snackbar"));
        }

        [Fact]
        public void AMinusSignAloneInAnIntegerWithLimitsIsKeptAsTyped()
        {
            // This must be set before opening, since the detail is fetched then. A negative
            // minimum makes a leading minus sign a valid start for a number.
            Data["Home/GetHomeDeviceDetail"]["softPanel"]["light"]["pVars"]["level"]["minimum"] = -10;
            OpenLamp();
            ShowUntil("\"40 %\"");
            Phone.Run("tap collapseSoftPanelLinearLayout 0");
            var typed = Phone.Run("type number_input_edit_text -");
            // A lone "-" does not parse as a number, yet it must neither throw nor be removed from
            // the field.
            Assert.DoesNotContain("FormatException", typed);
            Assert.Contains("#number_input_edit_text \"-\"", typed);
        }
    }
}
