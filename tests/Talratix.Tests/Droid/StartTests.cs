using System;
using System.IO;
using Android.App;
using AndroidHost;
using Cloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The app started as the example starts it (AndroidHost.Phone, a fresh data folder) against the cloud stand-in
    /// serving the repository's sample data: login, the email-first branch, and the relaunch with the saved session.
    /// </summary>
    [Collection("AppContext")]
    public class StartTests : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly CloudServer cloud;
        readonly string cloudUri, dataDir = Path.Combine(Path.GetTempPath(), "talratix-start-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone = new Phone();

        public StartTests()
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")))
                dir = dir.Parent;
            cloud = new CloudServer(JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json"))), log);
            cloudUri = cloud.Start(0);
            Host.Killed = Host.EndApp;
            phone.Start(cloudUri, dataDir);
        }

        public void Dispose()
        {
            Host.EndApp();
            cloud.Dispose();
            Directory.Delete(dataDir, true);
        }

        string Log() { lock (log) return log.ToString(); }

        string LogInScreen(string email)
        {
            Assert.Contains("#esv_actionbutton", phone.Run("show"));
            Assert.StartsWith("== LoginActivity", phone.Run("tap esv_actionbutton"));
            phone.Run("type editEmail " + email);
            return phone.Run("tap loginButton");
        }

        [Fact]
        public void LogsInEmailFirstAndHomeListsTheHomeMapsAppAndDeviceAlsoAfterARelaunch()
        {
            var password = LogInScreen("sample@example.org");

            Assert.StartsWith("== LoginActivity", password);
            Assert.Contains("#editPassword", password);
            Assert.Contains("GET /v3/Users/GetAccountStatus?email=sample%40example.org", Log());
            Assert.DoesNotContain("Auth/Login", Log());
            Assert.Contains("#TextInputLayout error \"loginPasswordInvalid\"", phone.Run("tap loginButton"));
            Assert.DoesNotContain("Auth/Login", Log());

            phone.Run("type editPassword sample-pass");
            var home = phone.Run("tap loginButton");

            Assert.StartsWith("== MainActivity", home);
            Assert.Contains("#title_text \"NightLight\"", home);
            Assert.Contains("\"email\":\"sample@example.org\",\"password\":\"sample-pass\"", Log());
            Assert.Contains("session /v4 Bearer sample-token", Log());

            phone.Start(cloudUri, dataDir);
            var again = phone.Run("show");

            Assert.StartsWith("== MainActivity", again);
            Assert.Contains("#title_text \"NightLight\"", again);
            Assert.Contains("#title \"Lamp\"", phone.Run("tab 1"));
            Assert.Single(Log().Split('\n'), l => l.StartsWith("POST /v3/Auth/Login"));
        }

        [Fact]
        public void AMalformedEmailShowsTheLoginScreensErrorWithNoCloudCall()
        {
            var screen = LogInScreen("sample");

            Assert.Contains("#errorTextView \"loginVerifyEmailError\"", screen);
            Assert.DoesNotContain("#editPassword", screen);
            Assert.DoesNotContain("/v3/Users", Log());
        }
    }
}
