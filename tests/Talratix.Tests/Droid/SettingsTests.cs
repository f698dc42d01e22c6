using System.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// Every Settings screen of a logged-in user, from the start (the stats screen with the studio's, in StudioTests):
    /// what it shows from the cloud's data and what it sends with the values typed.
    /// </summary>
    [Collection("AppContext")]
    public class SettingsTests : PhoneRun
    {
        /// <summary>
        /// Keys are the cloud calls they answer. Only newApps has email on among the fourteen
        /// notification categories. Of the two sessions, the Laptop's id 8 is the one invalidated
        /// later.
        /// </summary>
        public SettingsTests() : base(@"{
            ""Users/GetUserPublicInfo"": {""username"": ""sample"", ""fullName"": ""Sample User"", ""bio"": ""Tinkerer""},
            ""Users/UpdateUserPublicInfo"": {""iconURI"": """"},
            ""Auth/GetUserAccountInfo"": {""email"": ""sample@example.org"", ""phone"": ""+15551234567"", ""timeZone"": ""Europe/Prague"",
                ""settings"": {""promotional"": {""email"": true}}},
            ""Auth/GetNotificationSettings"": {""appAlerts"": {}, ""appShared"": {}, ""badgeGranted"": {}, ""deviceAlerts"": {}, ""deviceAccess"": {},
                ""deviceOwnership"": {}, ""featured"": {}, ""makerWanted"": {}, ""newApps"": {""email"": true}, ""newDevices"": {},
                ""newMakerWanted"": {}, ""newReview"": {}, ""publishing"": {}, ""questionAnswered"": {}},
            ""Blobs/GetIconMap"": {""badge"": {""disabled"": {""Creator"": ""c"", ""Maker"": ""m"", ""Innovation Circle"": ""i"", ""Early Access"": ""e""}}},
            ""Sessions/FindSessions"": [{""id"": 1, ""name"": ""Sample phone"", ""status"": ""connected"", ""platform"": ""Android""},
                {""id"": 8, ""name"": ""Laptop"", ""status"": ""disconnected"", ""platform"": ""web""}],
            ""Posts/CreatePost"": {""name"": {""username"": ""sample"", ""timestamp"": 1}}
        }")
        {
            // Logs in, then opens Settings, so each test starts on the Settings list.
            LogIn();
            Phone.Run("nav nav_settings");
        }

        [Fact]
        public void MyProfileShowsTheProfileAndSavesTheEdits()
        {
            // The name shown is the fullName seeded for GetUserPublicInfo.
            Assert.Contains("#userfullname \"Sample User\"", Phone.Run("tap settings_my_profile"));
            Phone.Run("type fullname Sample B. User");
            Phone.Run("type bio Maker of lamps");
            Phone.Run("menu menu_check");

            // The username in the query comes from the seeded profile, and the body carries both
            // typed fields.
            Assert.Contains("POST /v3/Users/UpdateUserPublicInfo?username=sample {\"fullName\":\"Sample B. User\",\"iconSourceURI\":\"\",\"bio\":\"Maker of lamps\"}", Log());
            // The snackbar comes only after the cloud call returns, hence ShowUntil.
            Assert.Contains("snackbar \"SettingsProfileSaved\"", ShowUntil("SettingsProfileSaved"));
        }

        [Fact]
        public void AccountInfoShowsTheAccountAndChangesTheTimeZone()
        {
            var info = Phone.Run("tap settings_account_info");
            Assert.Contains("#EmailText \"sample@example.org\"", info);
            Assert.Contains("#PhoneText \"+15551234567\"", info);
            // The expected name is taken from the host's time zone data, so the check holds on any
            // machine's locale.
            Assert.Contains("#TimeZoneTextView \"" + System.TimeZoneInfo.FindSystemTimeZoneById("Europe/Prague").DisplayName + "\"", info);

            Assert.Contains("#fclt_spinner", Phone.Run("tap TzChangeButton"));
            Phone.Run("tap fclt_spinner 0");
            Phone.Run("menu menu_item_next");

            Assert.Single(Requests("POST /v3/Auth/ChangeTimeZone"));
            // Exactly one change is sent, and it is not the seeded zone, so picking item 0 must
            // give another zone.
            Assert.DoesNotContain("Europe/Prague", Requests("POST /v3/Auth/ChangeTimeZone")[0]);
        }

        [Fact]
        public void ChangeEmailSendsTheCodesThenBothCodes()
        {
            Phone.Run("tap settings_account_info");
            var email = Phone.Run("tap ChangeEmailButton");
            Assert.Contains("#emailEt", email);
            Assert.DoesNotContain("#securityCodeEdit", email);
            Phone.Run("type emailEt new@example.org");
            Phone.Run("menu next_miitem");
            // Waits for the code request's progress dialog to close before the codes screen is
            // read.
            var codes = Settled();
            Assert.Contains("#securityCodeEdit", codes);
            Assert.DoesNotContain("#emailEt", codes);
            Phone.Run("type securityCodeEdit 111111");
            Phone.Run("type verificationCodeEdit 222222");
            Phone.Run("menu next_miitem");

            // The new email and the phone on file are both sent a code.
            Assert.Contains("POST /v3/Auth/SendVerificationCodes {\"recipients\":[{\"email\":\"new@example.org\"},{\"phone\":\"onfile\"}]}", Log());
            // The code typed into verificationCodeEdit is sent as the email code and
            // securityCodeEdit as the phone code.
            Assert.Contains("POST /v3/Auth/ChangeEmail {\"emailVerificationCode\":\"222222\",\"phoneVerificationCode\":\"111111\"}", Log());
        }

        [Fact]
        public void NotificationsShowTheSettingsAndSaveAToggle()
        {
            var screen = Phone.Run("tap settings_notifications");
            // A checked toggle can only come from newApps email, the seed's one true value.
            Assert.Contains("[x]", screen);
            Phone.Run("tap cs_toggle 9");

            // One tap saves at once, in a single request.
            var saved = Requests("POST /v3/Auth/PutNotificationSettings").Single();
            Assert.Contains("\"newApps\":{\"email\":false", saved);
            // newDevices was seeded empty but is saved with email on.
            Assert.Contains("\"newDevices\":{\"email\":true", saved);
        }

        [Fact]
        public void NotificationsSaveAToggleWhenTheCloudLeavesACategoryOut()
        {
            ((Newtonsoft.Json.Linq.JObject)Data["Auth/GetNotificationSettings"]).Remove("featured");
            Phone.Run("tap settings_notifications");
            // The featured category is missing from what the screen loaded, yet the save still
            // sends it, with email and mobile both on.
            Phone.Run("tap cs_toggle 9");

            var saved = Requests("POST /v3/Auth/PutNotificationSettings").Single();
            Assert.Contains("\"featured\":{\"email\":true,\"mobile\":true}", saved);
            Assert.Contains("\"newApps\":{\"email\":false", saved);
        }

        [Fact]
        public void SessionsListTheSessionsAndInvalidateAnotherOne()
        {
            var list = Phone.Run("tap settings_sessions");
            Assert.Contains("#session_name \"Laptop\"", list);
            Assert.Contains("#session_status \"lspActiveLabel\"", list);
            // Close button index 0 belongs to the Laptop session, as the sessionId=8 request
            // shows; -1 confirms the dialog.
            Phone.Run("tap close_session 0");
            Phone.Run("button -1");

            Assert.Single(Requests("POST /v3/Sessions/InvalidateSession?sessionId=8"));
            // After the invalidation, the reloaded list no longer shows the Laptop.
            Assert.DoesNotContain("Laptop", ShowUntil("#session_list"));
        }

        [Fact]
        public void AboutRowsOpenTheirScreens()
        {
            Assert.DoesNotContain("#loading_view", Phone.Run("tap settings_about"));
            Assert.Contains("terms-of-service.html", Phone.Run("tap terms"));
            Phone.Run("back");
            Assert.Contains("#copyrightPolicyButton", Phone.Run("tap copyright"));
            Phone.Run("back");
            // Contact us leaves the app with a SENDTO intent to a mailto address.
            Assert.Contains("-- outside the app: android.intent.action.SENDTO mailto:", Phone.Run("tap contact_us"));
        }

        [Fact]
        public void InviteSendsTheTypedEmail()
        {
            Phone.Run("tap settings_invite");
            Phone.Run("type invite_txt bob@example.org");
            Phone.Run("menu menu_done");

            Assert.Contains("POST /v3/ActionItems/InviteUser {\"email\":\"bob@example.org\"}", Log());
            Assert.Contains("settingsSendInviteSuccess", ShowUntil("settingsSendInviteSuccess"));
        }

        [Fact]
        public void FeedbackNeedsATitleAndSendsThePost()
        {
            Phone.Run("tap settings_feedback");
            // Appending ShowUntil catches the error whether it shows at once or later. Saving with
            // no title, and then with a title but no message, both fail without sending a post.
            Assert.Contains("settingsSendFeedbackEmptyValidationError", Phone.Run("menu actionSave") + ShowUntil("settingsSendFeedbackEmptyValidationError"));
            Phone.Run("type TitleText Crash");
            Assert.Contains("settingsSendFeedbackEmptyValidationError", Phone.Run("menu actionSave") + ShowUntil("settingsSendFeedbackEmptyValidationError"));
            Assert.Empty(Requests("POST /v3/Posts/CreatePost"));
            Phone.Run("type MessageEdit It crashed twice");
            Phone.Run("menu actionSave");

            Assert.Contains("settingsSendFeedbackSuccess", ShowUntil("settingsSendFeedbackSuccess"));
            // The JSON body escapes the newline, so the pattern matches a backslash and n after
            // the typed message, then the appended power-optimization line.
            Assert.Matches("\"title\":\"Crash\",\"message\":\"It crashed twice\\\\n.*Ignoring Android Power Optimizations: ", Requests("POST /v3/Posts/CreatePost").Single());
        }
    }
}
