using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The app started as the example starts it (AndroidHost.Phone, a fresh data folder) against the cloud stand-in
    /// serving the repository's sample data: login, the email-first branch, and the relaunch with the saved session.
    /// </summary>
    [Collection("AppContext")]
    public class StartTests : PhoneRun
    {
        string LogInScreen(string email)
        {
            // A fresh start shows the welcome screen, whose action button leads to login.
            Assert.Contains("#esv_actionbutton", Phone.Run("show"));
            Assert.StartsWith("== LoginActivity", Phone.Run("tap esv_actionbutton"));
            Phone.Run("type editEmail " + email);
            // Returns the screen after the first login tap, which only checks the email.
            return Phone.Run("tap loginButton");
        }

        [Fact]
        public void LogsInEmailFirstAndHomeListsTheHomeMapsAppAndDeviceAlsoAfterARelaunch()
        {
            var password = LogInScreen("sample@example.org");

            Assert.StartsWith("== LoginActivity", password);
            Assert.Contains("#editPassword", password);
            // The email is URL-encoded (@ as %40) and checked first, before any login call is
            // made.
            Assert.Contains("GET /v3/Users/GetAccountStatus?email=sample%40example.org", Log());
            Assert.DoesNotContain("Auth/Login", Log());
            // Tapping login with an empty password shows the error locally and still makes no
            // login call.
            Assert.Contains("#TextInputLayout error \"loginPasswordInvalid\"", Phone.Run("tap loginButton"));
            Assert.DoesNotContain("Auth/Login", Log());

            Phone.Run("type editPassword sample-pass");
            var home = Phone.Run("tap loginButton");

            Assert.StartsWith("== MainActivity", home);
            Assert.Contains("#title_text \"NightLight\"", home);
            Assert.Contains("\"email\":\"sample@example.org\",\"password\":\"sample-pass\"", Log());
            // The token from the login is used as a bearer for the /v4 session.
            Assert.Contains("session /v4 Bearer sample-token", Log());

            // The relaunch reuses the data folder, so the saved session must open Home without a
            // second Auth/Login.
            Relaunch();
            var again = Phone.Run("show");

            Assert.StartsWith("== MainActivity", again);
            Assert.Contains("#title_text \"NightLight\"", again);
            Assert.Contains("#title \"Lamp\"", Phone.Run("tab 1"));
            Assert.Single(Requests("POST /v3/Auth/Login"));
        }

        [Fact]
        public void AMalformedEmailShowsTheLoginScreensErrorWithNoCloudCall()
        {
            var screen = LogInScreen("sample");

            Assert.Contains("#errorTextView \"loginVerifyEmailError\"", screen);
            Assert.DoesNotContain("#editPassword", screen);
            // A malformed email is rejected before any /v3/Users call.
            Assert.DoesNotContain("/v3/Users", Log());
        }
    }
}
