using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The account jobs from the start, each with the data its run needs: sign-up, forgot password, logout, an
    /// invalid session, a required update and the cloud host screen.
    /// </summary>
    [Collection("AppContext")]
    public class AccountTests : PhoneRun
    {
        /// <summary>
        /// Canned cloud answers keyed by endpoint path under /v3. The session assertion at the end
        /// of sign-up expects this userAccessToken.
        /// </summary>
        public AccountTests() : base(@"{
            ""Auth/CreateAccount"": {""id"": 21, ""userAccessToken"": ""new-token"", ""pfx"": ""p"", ""crtChain"": ""c""},
            ""Auth/CompleteAccount"": {""username"": ""carol""},
            ""Auth/GenerateTempPassword"": {""recipient"": ""email""},
            ""EntryPoints/CheckVersion"": {""latestVersion"": ""2.5.0"", ""expiresAt"": 1000}
        }") { }

        [Fact]
        public void SignUpCreatesVerifiesAndCompletesTheAccountThenHomeIsLoggedIn()
        {
            Phone.Run("tap esv_actionbutton");
            Phone.Run("type editEmail carol@example.org");
            // Set before the tap, so the status answer sends the flow to account completion
            // instead of login.
            Data["Users/GetAccountStatus"]["nextStep"] = "completeAccount";
            Assert.Contains("#new_account_email_text_view \"carol@example.org\"", Phone.Run("tap loginButton"));
            Phone.Run("type new_account_name_edit_layout Carol Jones");
            Phone.Run("type new_account_password_edit_layout Secret123!");
            // The confirmation is one character short. This shows the error and keeps Continue
            // disabled.
            var mismatch = Phone.Run("type new_account_password_confirm_edit_layout Secret12!");
            Assert.Contains("error \"newPasswordDoesNotMatch\"", mismatch);
            Assert.Contains("#new_account_continue_button (disabled)", mismatch);

            Phone.Run("type new_account_password_confirm_edit_layout Secret123!");
            var verify = Phone.Run("tap new_account_continue_button");
            Assert.Contains("#email_verification_pin", verify);
            // Only an email was given, so only the email pin is asked for.
            Assert.DoesNotContain("#phone_verification_pin", verify);
            Phone.Run("tap verify_resend_button");
            Phone.Run("type hiddenEditText 123456");
            Assert.Contains("#welcome_title", Phone.Run("tap new_account_continue_button"));
            var home = Phone.Run("tap new_account_done_button");

            Assert.StartsWith("== MainActivity", home);
            Assert.Contains("#title_text \"NightLight\"", home);
            Assert.Contains("POST /v3/Auth/CreateAccount {\"email\":\"carol@example.org\"", Log());
            // The resend asks for the code at the email on file.
            Assert.Contains("POST /v3/Auth/SendVerificationCodes {\"recipients\":[{\"email\":\"onfile\"}]}", Log());
            // The JSON body is compared as text, so field order matters.
            Assert.Contains("POST /v3/Auth/CompleteAccount {\"fullName\":\"Carol Jones\",\"password\":\"Secret123!\",\"verificationCodes\":{\"email\":\"123456\"}}", Log());
            Assert.Contains("session /v4 Bearer new-token", Log());
        }

        [Fact]
        public void ForgotPasswordSendsTheCodeAndResetsWithTheTypedPasswords()
        {
            Phone.Run("tap esv_actionbutton");
            Phone.Run("type editEmail sample@example.org");
            Phone.Run("tap resetPasswordButton");
            Assert.Contains("#fccp_descTxt \"changePasswordVerificationCodeEmailedPageTitle\"", ShowUntil("#fccp_descTxt \""));
            Phone.Run("type fccp_v_vCodeTxt 777777");
            Phone.Run("type fccp_v_passTxt NewPass123!");
            Phone.Run("type fccp_v_passConfirmTxt NewPass12!");
            // A mismatch must block the save: no ResetPassword request may be sent.
            Assert.Contains("error \"newPasswordDoesNotMatch\"", Phone.Run("menu menu_item_save"));
            Assert.Empty(Requests("POST /v3/Auth/ResetPassword"));

            Phone.Run("type fccp_v_passConfirmTxt NewPass123!");
            Phone.Run("menu menu_item_save");

            Assert.Contains("#loginButton", ShowUntil("#loginButton"));
            Assert.Contains("POST /v3/Auth/GenerateTempPassword {\"email\":\"sample@example.org\"}", Log());
            Assert.Contains("POST /v3/Auth/ResetPassword {\"email\":\"sample@example.org\",\"newPassword\":\"NewPass123!\",\"tempPassword\":\"777777\"}", Log());
        }

        [Fact]
        public void LogoutInvalidatesTheSessionEndsTheProcessAndTheNextStartIsLoggedOut()
        {
            LogIn();
            Phone.Run("nav nav_settings");
            Phone.Run("tap btn_settings_logout");
            // Confirms the logout dialog.
            Phone.Run("button -1");

            // Logout ends the process. The wait allows up to three minutes.
            Assert.True(Killed.Wait(TimeSpan.FromMinutes(3)));
            Assert.False(LoggedInWhenKilled);
            Assert.Single(Requests("POST /v3/Sessions/InvalidateSession?sessionId=1"));
            Relaunch();
            var home = Phone.Run("show");
            Assert.Contains("#esv_text_title \"loginHomeExplanationText\"", home);
            // Still exactly one login: the relaunch starts logged out and does not log in again.
            Assert.Single(Requests("POST /v3/Auth/Login"));
        }

        [Fact]
        public void AnInvalidSessionOpensItsScreenWhoseButtonLeadsToLogin()
        {
            LogIn();
            Phone.Run("nav nav_settings");
            // An entry with status and body makes the listener answer 401 with that error name.
            Data["Auth/GetUserAccountInfo"] = JObject.Parse("{\"status\": 401, \"body\": {\"name\": \"SessionInvalid\"}}");
            var invalid = Phone.Run("tap settings_account_info");

            Assert.StartsWith("== SessionInvalidActivity", invalid);
            Assert.Contains("#message_text \"errorSessionInvalid\"", invalid);
            Assert.StartsWith("== LoginActivity", Phone.Run("tap button_login"));
            Assert.True(Killed.Wait(TimeSpan.FromMinutes(3)));
        }

        [Fact]
        public void UpgradeRequiredChecksTheVersionAndShowsTheUpdateScreen()
        {
            LogIn();
            Phone.Run("nav nav_settings");
            // A 426 UpgradeRequired answer leads to the version check and its screen.
            Data["Auth/GetUserAccountInfo"] = JObject.Parse("{\"status\": 426, \"body\": {\"name\": \"UpgradeRequired\"}}");
            Phone.Run("tap settings_account_info");
            var update = ShowUntil("UpdateRequiredActivity");

            Assert.StartsWith("== UpdateRequiredActivity", update);
            // The version comes from the canned CheckVersion answer.
            Assert.Contains("#version_text \"2.5.0\"", update);
            Assert.Single(Requests("GET /v3/EntryPoints/CheckVersion"));
        }

        [Fact]
        public void TheCloudHostScreenShowsTheHostAndSavesAnotherThenRestartsMain()
        {
            var screen = Phone.Run("start SetHostUriActivity");
            // The screen starts prefilled with the test listener's URI.
            Assert.Contains("#editTextHostUri \"" + CloudUri + "\"", screen);

            Phone.Run("type editTextHostUri http://127.0.0.1:9");
            Assert.StartsWith("== MainActivity", Phone.Run("tap buttonSave"));
            // The new host is applied to the static default and also persisted as the debug host.
            Assert.Equal("http://127.0.0.1:9", ClientDefaults.InitialCentralUri);
            Assert.Equal("http://127.0.0.1:9", AppContext.LoadDebugHostUriAsync().Result);
        }
    }
}
