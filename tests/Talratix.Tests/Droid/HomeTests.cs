using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Home's jobs run as the example runs them (AndroidHost.Phone against the cloud stand-in, the sample data plus
    /// a feed, an action item and a locked-device answer): the tabs and the home map events, the locked-devices
    /// dialog, the activity feed and alerts, action items, circles and app links.
    /// </summary>
    [Collection("AppContext")]
    public class HomeTests : PhoneRun
    {
        /// <summary>
        /// Me and Friend are reused as receiver, sender, owner and contributor in every frame built
        /// here.
        /// </summary>
        const string Me = "{\"username\":\"sample\",\"fullName\":\"Sample User\"}";
        const string Friend = "{\"username\":\"friend\",\"fullName\":\"Friend\"}";

        public HomeTests()
        {
            // The newer share invite comes first. The list test expects only one of these two
            // items to show a title row.
            Data["ActionItems/FindActionItems"] = JArray.Parse("[" + Item(1700000200000, "appShareInvited", "Garden", "tok-garden") + ","
                + Item(1700000100000, "referralInvited", "Nobody", "tok-none") + "]");
            Data["Activities/FindActivityFeed"] = JObject.Parse("{\"activities\":[" + Activity(1700000400000, 1, "appStarted", "appProcess", "NightLight", false) + "]}");
            // Starting the app answers with a changeable lock: Lamp is held by Friend's Radio.
            // This answer is what drives the locked-devices dialog.
            Data["ws:startApp"] = JObject.Parse("{\"error\":{\"name\":\"DeviceLocked\",\"lockChangeable\":true,\"devices\":[{\"name\":\"Lamp\",\"subjects\":"
                + "[{\"name\":\"Radio\",\"userPublic\":" + Friend + "}]}]}}");
        }

        /// <summary>
        /// The timestamp is what DeleteActionItem names, and the token is what AcceptActionItem
        /// names.
        /// </summary>
        static string Item(long timestamp, string type, string target, string token) =>
            "{\"timestamp\":" + timestamp + ",\"type\":\"" + type + "\",\"receiver\":" + Me + ",\"sender\":" + Friend + ",\"targetName\":\"" + target
            + "\",\"acceptToken\":\"" + token + "\",\"params\":{\"target\":{\"name\":\"" + target + "\"},\"initiator\":{\"icon\":\"\"}}}";

        /// <summary>
        /// With alert set, the activity also goes to the alert list. There, deviceAlert with data
        /// type Reset reads "deviceAlertReset".
        /// </summary>
        static string Activity(long timestamp, int order, string type, string model, string name, bool alert) =>
            "{\"type\":\"" + type + "\",\"timestamp\":" + timestamp + ",\"order\":" + order + ",\"alert\":" + (alert ? "true" : "false")
            + ",\"model\":{\"type\":\"" + model + "\",\"name\":\"" + name + "\",\"owner\":" + Me + "},\"data\":{\"type\":\"Reset\"}}";

        /// <summary>
        /// Pushed frames are handled asynchronously, so the screen is polled until it matches.
        /// </summary>
        string PushUntil(string frame, Func<string, bool> expected)
        {
            Push(frame);
            return ShowUntil(expected);
        }

        [Fact]
        public void TheTabsListTheHomeMapAndFollowItsAddUpdateAndDeleteEvents()
        {
            Assert.Contains("#title_text \"NightLight\"", LogIn());
            Assert.Contains("#title \"Lamp\"", Phone.Run("tab 1"));
            Assert.Contains("#my_circle_card_user_full_name \"Friend\"", Phone.Run("tab 2"));
            Assert.Contains("#connectedTextView \"connPageStatusOnline\"", Phone.Run("tab 3"));

            Phone.Run("tab 1");
            // This prefix ends at shortDescription's key, so each use appends the value and closes
            // the braces.
            var device = "{\"nameType\":\"device\",\"name\":\"Fan\",\"owner\":" + Me + ",\"contributors\":[" + Me + "],\"explicit\":true,\"shortDescription\":";
            Assert.Contains("#title \"Fan\"", PushUntil("{\"data\":{\"type\":\"homeMapAdd\",\"model\":" + device + "\"A fan\"}}}", s => s.Contains("\"Fan\"")));
            Assert.Contains("#description \"A quiet fan\"", PushUntil("{\"data\":{\"type\":\"homeMapUpdate\",\"name\":\"Fan\",\"model\":" + device + "\"A quiet fan\"}}}", s => s.Contains("A quiet fan")));
            // A delete names the device by nameType, name and ownerName, not by a model.
            var gone = PushUntil("{\"data\":{\"type\":\"homeMapDelete\",\"nameType\":\"device\",\"name\":\"Lamp\",\"ownerName\":\"sample\"}}", s => !s.Contains("\"Lamp\""));
            Assert.DoesNotContain("#title \"Lamp\"", gone);
            Assert.Contains("#title \"Fan\"", gone);
        }

        [Fact]
        public void ADeviceAddedBelowAHiddenOneIsListed()
        {
            ((JArray)Data["homeMap"]["devices"]).Add(JObject.Parse("{\"name\":\"Hub\",\"owner\":" + Me + ",\"contributors\":[" + Me + "],\"explicit\":false,\"createdAt\":1700000100000}"));
            // Hub has explicit false and an earlier createdAt than a pushed device. The added Fan
            // must still be listed next to Lamp.
            LogIn();
            Assert.Contains("#title \"Lamp\"", Phone.Run("tab 1"));

            var device = "{\"nameType\":\"device\",\"name\":\"Fan\",\"owner\":" + Me + ",\"contributors\":[" + Me + "],\"explicit\":true}";
            var added = PushUntil("{\"data\":{\"type\":\"homeMapAdd\",\"model\":" + device + "}}", s => s.Contains("\"Fan\""));
            Assert.Contains("#title \"Fan\"", added);
            Assert.Contains("#title \"Lamp\"", added);
        }

        [Fact]
        public void StartingAnAppWhoseDeviceIsLockedShowsTheLockedDevicesDialog()
        {
            LogIn();
            // Toggling the app sends startApp, which the DeviceLocked answer refuses.
            var screen = Run("check cs_toggle", "lddLockedTitle");

            Assert.Contains("-- dialog AlertDialog title \"lddLockedTitle\"", screen);
            Assert.Contains("#message_text \"lddLockedByMyAppMessage\"", screen);
            Assert.Contains("#device_locked_item \"lddDeviceLockedBySharedApp\"", screen);
            Assert.Contains("\"type\":\"startApp\"", Log());
        }

        [Fact]
        public void StoppingAStartedAppSendsOneStopAndWaitsForTheStoppedStatus()
        {
            LogIn();
            // Cloned so the served home map keeps its own status.
            var app = (JObject)Data["homeMap"]["apps"][0].DeepClone();
            app["nameType"] = "app";
            app["status"] = new JObject { ["value"] = "started" };
            // The toggle is checked only once the app reads as started.
            PushUntil("{\"data\":{\"type\":\"homeMapUpdate\",\"name\":\"NightLight\",\"model\":" + app + "}}", s => s.Contains("#cs_toggle [x]"));

            Phone.Run("check cs_toggle");
            Assert.Contains("\"type\":\"stopApp\"", Sent("stopApp"));
            app["status"] = new JObject { ["value"] = "stopped" };
            Push("{\"data\":{\"type\":\"homeMapUpdate\",\"name\":\"NightLight\",\"model\":" + app + "}}");
            // Waits for the stopped update to be handled before counting. A second stopApp would
            // then show as another log line.
            Settled();
            Assert.Single(Log().Split('\n').Where(l => l.Contains("\"type\":\"stopApp\"")));
        }

        [Fact]
        public void TheActivityFeedListsTheFeedAddsAPushedActivityAndShowsAlerts()
        {
            LogIn();
            var feed = Phone.Run("menu op_activity_feed");
            Assert.Contains("#description_text \"actAppStarted\"", feed);

            // A later order than the feed's entry. The pushed alert must be added without dropping
            // "actAppStarted".
            var pushed = PushUntil("{\"topic\":[\"activity\",\"feed\"],\"data\":{\"type\":\"activityEvent\",\"activity\":"
                + Activity(1700000500000, 2, "deviceAlert", "device", "Lamp", true) + "}}", s => s.Contains("#title_text \"Lamp\""));
            Assert.Contains("#title_text \"Lamp\"", pushed);
            Assert.Contains("#description_text \"actAppStarted\"", pushed);

            var alerts = Phone.Run("check alert_switch");
            // Only the text after #alert_list is searched, so a match in the main feed does not
            // count. If the list is absent, IndexOf gives -1 and Substring throws.
            Assert.Contains("#description_text \"deviceAlertReset\"", alerts.Substring(alerts.IndexOf("#alert_list")));
        }

        [Fact]
        public void ActionItemsAcceptDismissDismissAllAndFollowCreatedItems()
        {
            LogIn();
            var list = Phone.Run("menu op_notifications");
            // One of the two fetched items has a title row.
            Assert.Single(list.Split('\n'), l => l.Contains("#titleView"));
            Assert.Contains("#primaryActionView \"actionItemShareInvitePrimaryButton\"", list);

            Assert.Contains("-- snackbar \"actionItemShareInviteAcceptHelpMsg\"", Phone.Run("tap primaryActionView 0"));
            Assert.Contains("POST /v3/ActionItems/AcceptActionItem?acceptToken=tok-garden", Log());

            // The accepted item leaves the list empty.
            Assert.DoesNotContain("#titleView", Phone.Run("show"));
            // This push is not awaited; the next waits until both items show.
            Push("{\"data\":{\"type\":\"actionItemCreated\",\"actionItem\":" + Item(1700000300000, "deviceShareInvited", "Fan", "tok-fan") + "}}");
            var two = PushUntil("{\"data\":{\"type\":\"actionItemCreated\",\"actionItem\":" + Item(1700000350000, "appShareInvited", "Clock", "tok-clock") + "}}",
                s => s.Split('\n').Count(l => l.Contains("#titleView")) == 2);
            Assert.Contains("actionItemShareDeviceInviteTitle", two);

            // Row 0 is the Clock item, the newer of the two. Dismiss all then deletes the Fan
            // item.
            Phone.Run("tap binView 0");
            Assert.Contains("POST /v3/ActionItems/DeleteActionItem?timestamp=1700000350000", Log());
            Phone.Run("menu action_dismiss_all");
            Assert.Contains("POST /v3/ActionItems/DeleteActionItem?timestamp=1700000300000", Log());
            Assert.DoesNotContain("#titleView", Phone.Run("show"));
        }

        [Fact]
        public void CirclesAddAMemberWithTheAppsAndDevicesPickedThenDeleteAMember()
        {
            LogIn();
            Phone.Run("tab 2");
            Phone.Run("tap add_circle_btn");
            // An address without "@" shows the error, and Next stays on the circle-add screen.
            Assert.Contains("error \"acmDialogEmailValidError\"", Phone.Run("type etEmail cousin"));
            Assert.StartsWith("== MainActivity title \"dshCircleAdd\"", Phone.Run("menu menuNext"));

            Phone.Run("type etEmail cousin@example.org");
            Assert.Contains("#txt_device_name \"NightLight\"", Phone.Run("menu menuNext"));
            // NightLight is picked on the apps tab and Lamp on the devices tab. Each item is
            // shared in its own request, with "@" encoded as %40.
            Phone.Run("tap checkbox 0");
            Assert.Contains("#txt_device_name \"Lamp\"", Phone.Run("tab 1"));
            Phone.Run("tap checkbox 0");
            Phone.Run("menu action_done");
            Assert.Contains("POST /v3/Circles/ShareToCircle?names=NightLight&email=cousin%40example.org", Log());
            Assert.Contains("POST /v3/Circles/ShareToCircle?names=Lamp&email=cousin%40example.org", Log());

            Phone.Run("tab 2");
            Assert.Contains("#list_item_text \"settingsCircleCardDeleteLabel\"", Phone.Run("tap my_circle_card_user_more_btn"));
            // Row 1 of the card's menu opens the removal warning.
            Assert.Contains("title \"settingsCircleRemoveWarningTitle\"", Phone.Run("tap listView 1"));
            Phone.Run("button -1");
            Assert.Contains("POST /v3/Circles/RemoveCircle?username=friend&email=friend%40example.org", Log());
        }

        [Fact]
        public void AnAppLinkOpensItsScreenAfterTheLoginItNeedsAndAnUnknownLinkOpensHome()
        {
            // Before login the link opens the login screen. After login the link's token is
            // accepted and the notification list opens.
            var login = Phone.Run("start MainActivity https://applinks.appcloud.example/action-accept/tok-garden");
            Assert.StartsWith("== LoginActivity", login);

            Phone.Run("type editEmail sample@example.org");
            Phone.Run("tap loginButton");
            Phone.Run("type editPassword x");
            var accepted = Phone.Run("tap loginButton");
            Assert.StartsWith("== MainActivity title \"dshNotificationListTitle\"", accepted);
            Assert.Contains("POST /v3/ActionItems/AcceptActionItem?acceptToken=tok-garden", Log());

            Assert.Contains("title \"dialog_unavailable_qa_title\"", Phone.Run("start MainActivity dalvadex://questions"));
            // A link path the app does not know opens Home.
            Assert.StartsWith("== MainActivity title \"rootHomeTitle\"", Phone.Run("start MainActivity https://applinks.appcloud.example/nowhere"));
        }
    }
}
