using System;
using System.IO;
using System.Linq;
using Android.App;
using AndroidHost;
using Cloud;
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
    public class HomeTests : IDisposable
    {
        const string Me = "{\"username\":\"sample\",\"fullName\":\"Sample User\"}";
        const string Friend = "{\"username\":\"friend\",\"fullName\":\"Friend\"}";

        readonly StringWriter log = new StringWriter();
        readonly CloudServer cloud;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "talratix-home-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone = new Phone();

        public HomeTests()
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")))
                dir = dir.Parent;
            var data = JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")));
            data["ActionItems/FindActionItems"] = JArray.Parse("[" + Item(1700000200000, "appShareInvited", "Garden", "tok-garden") + ","
                + Item(1700000100000, "referralInvited", "Nobody", "tok-none") + "]");
            data["Activities/FindActivityFeed"] = JObject.Parse("{\"activities\":[" + Activity(1700000400000, 1, "appStarted", "appProcess", "NightLight", false) + "]}");
            data["ws:startApp"] = JObject.Parse("{\"error\":{\"name\":\"DeviceLocked\",\"lockChangeable\":true,\"devices\":[{\"name\":\"Lamp\",\"subjects\":"
                + "[{\"name\":\"Radio\",\"userPublic\":" + Friend + "}]}]}}");
            cloud = new CloudServer(data, log);
            var cloudUri = cloud.Start(0);
            Host.Killed = Host.EndApp;
            phone.Start(cloudUri, dataDir);
        }

        public void Dispose()
        {
            Host.EndApp();
            cloud.Dispose();
            Directory.Delete(dataDir, true);
        }

        static string Item(long timestamp, string type, string target, string token) =>
            "{\"timestamp\":" + timestamp + ",\"type\":\"" + type + "\",\"receiver\":" + Me + ",\"sender\":" + Friend + ",\"targetName\":\"" + target
            + "\",\"acceptToken\":\"" + token + "\",\"params\":{\"target\":{\"name\":\"" + target + "\"},\"initiator\":{\"icon\":\"\"}}}";

        static string Activity(long timestamp, int order, string type, string model, string name, bool alert) =>
            "{\"type\":\"" + type + "\",\"timestamp\":" + timestamp + ",\"order\":" + order + ",\"alert\":" + (alert ? "true" : "false")
            + ",\"model\":{\"type\":\"" + model + "\",\"name\":\"" + name + "\",\"owner\":" + Me + "},\"data\":{\"type\":\"Reset\"}}";

        string Log() { lock (log) return log.ToString(); }

        string LogIn()
        {
            if (!phone.Run("show").StartsWith("== LoginActivity"))
                phone.Run("tap esv_actionbutton");
            phone.Run("type editEmail sample@example.org");
            phone.Run("tap loginButton");
            phone.Run("type editPassword sample-pass");
            return phone.Run("tap loginButton");
        }

        /// <summary>Runs the command, then looks at the screen until it is as expected (generous bound): answers and
        /// events that come over the session socket land after the command's idle wait.</summary>
        string Until(string command, Func<string, bool> expected)
        {
            var screen = phone.Run(command);
            for (int i = 0; i < 60 && !expected(screen); i++)
                screen = phone.Run("show");
            return screen;
        }

        string PushUntil(string frame, Func<string, bool> expected)
        {
            cloud.Push(frame).Wait();
            return Until("show", expected);
        }

        [Fact]
        public void TheTabsListTheHomeMapAndFollowItsAddUpdateAndDeleteEvents()
        {
            Assert.Contains("#title_text \"NightLight\"", LogIn());
            Assert.Contains("#title \"Lamp\"", phone.Run("tab 1"));
            Assert.Contains("#my_circle_card_user_full_name \"Friend\"", phone.Run("tab 2"));
            Assert.Contains("#connectedTextView \"connPageStatusOnline\"", phone.Run("tab 3"));

            phone.Run("tab 1");
            var device = "{\"nameType\":\"device\",\"name\":\"Fan\",\"owner\":" + Me + ",\"contributors\":[" + Me + "],\"explicit\":true,\"shortDescription\":";
            Assert.Contains("#title \"Fan\"", PushUntil("{\"data\":{\"type\":\"homeMapAdd\",\"model\":" + device + "\"A fan\"}}}", s => s.Contains("\"Fan\"")));
            Assert.Contains("#description \"A quiet fan\"", PushUntil("{\"data\":{\"type\":\"homeMapUpdate\",\"name\":\"Fan\",\"model\":" + device + "\"A quiet fan\"}}}", s => s.Contains("A quiet fan")));
            var gone = PushUntil("{\"data\":{\"type\":\"homeMapDelete\",\"nameType\":\"device\",\"name\":\"Lamp\",\"ownerName\":\"sample\"}}", s => !s.Contains("\"Lamp\""));
            Assert.DoesNotContain("#title \"Lamp\"", gone);
            Assert.Contains("#title \"Fan\"", gone);
        }

        [Fact]
        public void StartingAnAppWhoseDeviceIsLockedShowsTheLockedDevicesDialog()
        {
            LogIn();
            var screen = Until("check cs_toggle", s => s.Contains("lddLockedTitle"));

            Assert.Contains("-- dialog AlertDialog title \"lddLockedTitle\"", screen);
            Assert.Contains("#message_text \"lddLockedByMyAppMessage\"", screen);
            Assert.Contains("#device_locked_item \"lddDeviceLockedBySharedApp\"", screen);
            Assert.Contains("\"type\":\"startApp\"", Log());
        }

        [Fact]
        public void TheActivityFeedListsTheFeedAddsAPushedActivityAndShowsAlerts()
        {
            LogIn();
            var feed = phone.Run("menu op_activity_feed");
            Assert.Contains("#description_text \"actAppStarted\"", feed);

            var pushed = PushUntil("{\"topic\":[\"activity\",\"feed\"],\"data\":{\"type\":\"activityEvent\",\"activity\":"
                + Activity(1700000500000, 2, "deviceAlert", "device", "Lamp", true) + "}}", s => s.Contains("#title_text \"Lamp\""));
            Assert.Contains("#title_text \"Lamp\"", pushed);
            Assert.Contains("#description_text \"actAppStarted\"", pushed);

            var alerts = phone.Run("check alert_switch");
            Assert.Contains("#description_text \"deviceAlertReset\"", alerts.Substring(alerts.IndexOf("#alert_list")));
        }

        [Fact]
        public void ActionItemsAcceptDismissDismissAllAndFollowCreatedItems()
        {
            LogIn();
            var list = phone.Run("menu op_notifications");
            Assert.Single(list.Split('\n'), l => l.Contains("#titleView"));
            Assert.Contains("#primaryActionView \"actionItemShareInvitePrimaryButton\"", list);

            Assert.Contains("-- snackbar \"actionItemShareInviteAcceptHelpMsg\"", phone.Run("tap primaryActionView 0"));
            Assert.Contains("POST /v3/ActionItems/AcceptActionItem?acceptToken=tok-garden", Log());

            Assert.DoesNotContain("#titleView", phone.Run("show"));
            cloud.Push("{\"data\":{\"type\":\"actionItemCreated\",\"actionItem\":" + Item(1700000300000, "deviceShareInvited", "Fan", "tok-fan") + "}}").Wait();
            var two = PushUntil("{\"data\":{\"type\":\"actionItemCreated\",\"actionItem\":" + Item(1700000350000, "appShareInvited", "Clock", "tok-clock") + "}}",
                s => s.Split('\n').Count(l => l.Contains("#titleView")) == 2);
            Assert.Contains("actionItemShareDeviceInviteTitle", two);

            phone.Run("tap binView 0");
            Assert.Contains("POST /v3/ActionItems/DeleteActionItem?timestamp=1700000350000", Log());
            phone.Run("menu action_dismiss_all");
            Assert.Contains("POST /v3/ActionItems/DeleteActionItem?timestamp=1700000300000", Log());
            Assert.DoesNotContain("#titleView", phone.Run("show"));
        }

        [Fact]
        public void CirclesAddAMemberWithTheAppsAndDevicesPickedThenDeleteAMember()
        {
            LogIn();
            phone.Run("tab 2");
            phone.Run("tap add_circle_btn");
            Assert.Contains("error \"acmDialogEmailValidError\"", phone.Run("type etEmail cousin"));
            Assert.StartsWith("== MainActivity title \"dshCircleAdd\"", phone.Run("menu menuNext"));

            phone.Run("type etEmail cousin@example.org");
            Assert.Contains("#txt_device_name \"NightLight\"", phone.Run("menu menuNext"));
            phone.Run("tap checkbox 0");
            Assert.Contains("#txt_device_name \"Lamp\"", phone.Run("tab 1"));
            phone.Run("tap checkbox 0");
            phone.Run("menu action_done");
            Assert.Contains("POST /v3/Circles/ShareToCircle?names=NightLight&email=cousin%40example.org", Log());
            Assert.Contains("POST /v3/Circles/ShareToCircle?names=Lamp&email=cousin%40example.org", Log());

            phone.Run("tab 2");
            Assert.Contains("#list_item_text \"settingsCircleCardDeleteLabel\"", phone.Run("tap my_circle_card_user_more_btn"));
            Assert.Contains("title \"settingsCircleRemoveWarningTitle\"", phone.Run("tap listView 1"));
            phone.Run("button -1");
            Assert.Contains("POST /v3/Circles/RemoveCircle?username=friend&email=friend%40example.org", Log());
        }

        [Fact]
        public void AnAppLinkOpensItsScreenAfterTheLoginItNeedsAndAnUnknownLinkOpensHome()
        {
            var login = phone.Run("start MainActivity https://applinks.appcloud.example/action-accept/tok-garden");
            Assert.StartsWith("== LoginActivity", login);

            var accepted = LogIn();
            Assert.StartsWith("== MainActivity title \"dshNotificationListTitle\"", accepted);
            Assert.Contains("POST /v3/ActionItems/AcceptActionItem?acceptToken=tok-garden", Log());

            Assert.Contains("title \"dialog_unavailable_qa_title\"", phone.Run("start MainActivity dalvadex://questions"));
            Assert.StartsWith("== MainActivity title \"rootHomeTitle\"", phone.Run("start MainActivity https://applinks.appcloud.example/nowhere"));
        }
    }
}
