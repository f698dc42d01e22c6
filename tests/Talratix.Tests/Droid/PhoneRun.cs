using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using AndroidHost;
using Cloud;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Talratix.Tests.Droid
{
    /// <summary>
    /// The app started as the example starts it (AndroidHost.Phone, a fresh data folder) against the cloud stand-in
    /// serving the repository's sample data with the test's own entries added. Killing the app's process ends the app,
    /// drops what its statics kept past it (logout leaves the cloud calls cancelled) and sets Killed, so a test can
    /// relaunch it.
    /// </summary>
    public abstract class PhoneRun : IDisposable
    {
        readonly StringWriter log = new StringWriter();
        readonly CloudServer cloud;
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "talratix-phone-" + Guid.NewGuid().ToString("N"));
        protected readonly string CloudUri;
        protected readonly Phone Phone = new Phone();
        protected readonly ManualResetEventSlim Killed = new ManualResetEventSlim();
        protected bool LoggedInWhenKilled;

        /// <summary>The cloud stand-in's data: a test may change an entry before the call it answers.</summary>
        protected readonly JObject Data;

        protected PhoneRun(string entries = "{}")
        {
            var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")))
                dir = dir.Parent;
            Data = JObject.Parse(File.ReadAllText(Path.Combine(dir.FullName, "stubs", "Cloud", "sample.json")));
            Data.Merge(JObject.Parse(entries));
            cloud = new CloudServer(Data, log);
            CloudUri = cloud.Start(0);
            Host.Killed = () => { LoggedInWhenKilled = AppContext.UserLoggedIn; Host.EndApp(); CloudBrokerPool.CancelAll = false; Killed.Set(); };
            Phone.Start(CloudUri, dataDir);
        }

        public void Dispose()
        {
            Host.EndApp();
            cloud.Dispose();
            Directory.Delete(dataDir, true);
        }

        /// <summary>Starts the app again on the same data folder, as a relaunch finds it.</summary>
        protected void Relaunch() => Phone.Start(CloudUri, dataDir);

        protected string Log() { lock (log) return log.ToString(); }

        /// <summary>The requests the cloud stand-in printed, one a line.</summary>
        protected string[] Requests(string start) => Log().Split('\n').Where(l => l.StartsWith(start)).ToArray();

        /// <summary>Logs the sample user in from Home's empty state and returns Home.</summary>
        protected string LogIn()
        {
            Phone.Run("tap esv_actionbutton");
            Phone.Run("type editEmail sample@example.org");
            Phone.Run("tap loginButton");
            Phone.Run("type editPassword x");
            return Phone.Run("tap loginButton");
        }

        /// <summary>Pushes a frame as the stand-in's operator types it (single quotes stand for double ones).</summary>
        protected void Push(string frame) => cloud.Push(frame.Replace('\'', '"')).Wait();

        /// <summary>Runs the command and shows the screen until it holds what the command brings.</summary>
        protected string Run(string command, string expected)
        {
            var screen = Phone.Run(command);
            if (!screen.Contains(expected))
                screen = ShowUntil(expected);
            Assert.Contains(expected, screen);
            return screen;
        }

        /// <summary>Shows the screen until it holds the text (the app answers some taps only after a cloud call).</summary>
        protected string ShowUntil(string text) => ShowUntil(s => s.Contains(text));

        /// <summary>Shows the screen until the progress dialog of a cloud call has closed.</summary>
        protected string Settled() => ShowUntil(s => !s.Contains("FullscreenProgressDialog"));

        /// <summary>Shows the screen until it is as expected (answers and events that come over the session socket land
        /// after a command's idle wait), or the last one after a generous bound.</summary>
        protected string ShowUntil(Func<string, bool> shows)
        {
            var screen = Phone.Run("show");
            for (int i = 0; i < 50 && !shows(screen); i++)
                screen = Phone.Run("show");
            return screen;
        }

        /// <summary>The last line of the cloud log that holds the text, once there is one (generous bound).</summary>
        protected string Sent(string text)
        {
            for (var waited = Stopwatch.StartNew(); !Log().Contains(text) && waited.Elapsed < TimeSpan.FromSeconds(30);)
                Thread.Sleep(100);
            return Log().Split('\n').LastOrDefault(l => l.Contains(text)) ?? Log();
        }
    }
}
