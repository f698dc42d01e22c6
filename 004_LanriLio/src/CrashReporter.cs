using HockeyApp.Android;
using System;
using System.IO;
using System.Text;

/// <summary>
/// Crash reporting settings; user and contact set here are read by the listener when a report is
/// built.
/// </summary>
static class CrashReporter
{
    public static string UserId;

    public static string Contact;

    private class CrashListener : CrashManagerListener
    {
        public CrashListener(string logDirectory)
        {
            this.logDirectory = logDirectory;
        }

        public override string UserID
        {
            get
            {
                // Falls back to the SDK's own value only when no user ID has been set.
                return CrashReporter.UserId ?? base.UserID;
            }
        }

        public override string Contact
        {
            get
            {
                return CrashReporter.Contact ?? base.Contact;
            }
        }

        public override string Description
        {
            get
            {
                var text = new StringBuilder();
                text.AppendLine("Last minute log is:");

                // Caps the attached log text; the budget is split evenly across files and
                // subdirectories at each level.
                const int retrievedLogMaxLength = 1024 * 60; // 60 KB
                LogRetrieve(text, logDirectory, retrievedLogMaxLength);

                return text.ToString();
            }
        }

        public override bool ShouldAutoUploadCrashes()
        {
            return true;
        }

        private string logDirectory;
    }

    /// <summary>
    /// Set up HockeyApp for crash-reporting.
    /// </summary>
    /// <param name="context">The Android application context.</param>
    /// <param name="appId">The App ID of this app at HockeyApp.</param>
    /// <param name="logDirectory">If speciifed, logs in this directory will be attached to bug reports.</param>
    public static void RegisterCrashManager(Android.Content.Context context, string appId, string logDirectory)
    {
        // Unobserved task exceptions are left to the runtime instead of ending the process.
        CrashManager.TerminateOnUnobservedTaskException = false;

        CrashManager.Register(context, appId, new CrashListener(logDirectory));
    }

    /// <summary>
    /// Recursively retrieve logs and stores their text in a <see cref="StringBuilder"/> that has max sum of bytes.
    /// </summary>
    /// <param name="logText">The builder that receives the log text.</param>
    /// <param name="directoryPath">The directory whose logs are read.</param>
    /// <param name="maxBytes">The maximum amount of log text to take from this directory.</param>
    private static void LogRetrieve(StringBuilder logText, string directoryPath, int maxBytes)
    {
        var bytePerLog = maxBytes;

        string[] files = new string[] { };
        string[] directories = new string[] { };

        try
        {
            files = System.IO.Directory.GetFiles(directoryPath);
            directories = System.IO.Directory.GetDirectories(directoryPath);

            // An empty directory adds nothing and would divide by zero below.
            if (files.Length + directories.Length == 0) // preventing division by zero
            {
                return;
            }
            // Each entry gets an equal share, e.g. 61440 over 3 files and 1 subdirectory gives
            // 15360 each; a subdirectory passes its share down and splits it again.
            bytePerLog = maxBytes / (files.Length + directories.Length);

            foreach (var path in files)
            {
                logText.AppendLine("____________________________________________________________________________________________");
                logText.AppendLine($"[LOG]: {path}");
                logText.AppendLine("____________________________________________________________________________________________");
                
                string text;
                try
                {
                    // ReadWrite sharing lets a log still open for writing by the app be read.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs))
                    {
                        text = sr.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    // A read failure is recorded in place of the log so the other files are still
                    // attached.
                    text = $"[Error reading log: {e.Message}\n";
                }

                // Keeps only the tail of each file, the most recent entries; the limit counts
                // characters, not encoded bytes.
                int startingIndex = Math.Max(0, text.Length - bytePerLog);
                int readBytes = text.Length - startingIndex;
                logText.AppendLine(text.Substring(startingIndex, readBytes)).AppendLine();
            }
        }
        catch (Exception e)
        {
            var txt = $"[Error Creating description for logs in: {directoryPath}, where: {e.Message}]";
            logText.AppendLine(txt).AppendLine();
        }

        // Runs even when the file loop failed; directories is then empty if listing itself failed.
        try
        {
            foreach (var path in directories)
            {
                LogRetrieve(logText, path, bytePerLog);
            }
        }
        catch (Exception e)
        {
            var txt = $"[Error reading directory: {directoryPath}, where: {e.Message}]";
            logText.AppendLine(txt).AppendLine();
        }
    }

    public static void SetUserAndContact(string userId, string contact)
    {
        UserId = userId;
        Contact = contact;
    }
}
