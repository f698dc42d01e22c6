/*
 * Registers crash reporting and metrics with the HockeyApp SDK, and supplies a listener that fills
 * each crash report with the user identity and with the newest part of every log file under a
 * directory tree. The static UserId and Email fields are shared between SetUserContactInfo and the
 * listener. Because the listener reads them when a report is built, values set after registration
 * still reach later reports. Crashes are reported without prompting the user.
 */
using Android.App;
using Android.Content;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using System;
using System.IO;
using System.Text;

namespace Talratix
{
  static class HockeyApp
  {
    public static String UserId;
    public static String Email;

    /// <summary>
    /// Listener whose getters run when a crash report is built, so they always reflect the current
    /// static fields.
    /// </summary>
    private class TalratixCrashManagerListener : CrashManagerListener
    {
      private string logDir;

      public TalratixCrashManagerListener(string logDir)
      {
        this.logDir = logDir;
      }

      public override string UserID
      {
        get
        {
          // Falls back to the SDK's own value when SetUserContactInfo has not supplied a user id.
          return UserId ?? base.UserID;
        }
      }

      public override string Contact
      {
        get
        {
          return Email ?? base.Contact;
        }
      }

      public override string Description
      {
        get
        {
          var sb = new StringBuilder();
          sb.AppendLine("[UserApp HockeyApp Report]");
          // The whole log tree shares one budget of 61440 characters (12*5120).
          CollectLogs(sb, logDir, 12*5120);
          return sb.ToString();
        }
      }

      public override bool ShouldAutoUploadCrashes()
      {
        return true;
      }
    }

    public static void ConfigureHockeyApp(Activity context,
      Application application,
      string hockeyAppId,
      string logDir)
    {
      // Keeps the crash manager from ending the process on unobserved task exceptions.
      CrashManager.TerminateOnUnobservedTaskException = false;
      CrashManager.Register(context, hockeyAppId, new TalratixCrashManagerListener(logDir));
      MetricsManager.Register(application, hockeyAppId);
    }

    private static void CollectLogs(StringBuilder builder, string path, int lengthLimit)
    {
      var limit = 0;
      // Starts empty so the recursion below does nothing if listing this directory throws.
      var directories = new string[] { };
      try
      {
        var logFiles = Directory.GetFiles(path);
        directories = Directory.GetDirectories(path);
        var totalEntries = logFiles.Length + directories.Length;
        if (totalEntries == 0)
          return;
        // Splits the budget evenly over the files and subdirectories at this level. For example,
        // 61440 over 3 files and 1 subdirectory gives 15360 each, and that subdirectory splits its
        // 15360 again.
        limit = lengthLimit / totalEntries;

        foreach (var logFile in logFiles)
        {
          builder.AppendLine("========================================");
          builder.AppendLine("Log file \"" + logFile + "\"");
          builder.AppendLine("========================================");

          string text;
          try
          {
            using (var fs = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs))
              text = sr.ReadToEnd();
          }
          catch (System.Exception ex)
          {
            text = "!!! FAILED TO READ LOG FILE (" + ex.Message + ") !!!";
          }

          // Keeps only the last limit characters of the file, or all of it if shorter. A
          // read-failure message is trimmed the same way.
          var start = Math.Max(0, text.Length - limit);
          var length = (text.Length - start);
          builder
            .AppendLine(text.Substring(start, length))
            .AppendLine();
        }
      }
      catch (System.Exception ex)
      {
        var message = "!!! FAILED COLLECTING LOGS FROM " + path + " (" + ex.Message + ") !!!";
        builder.AppendLine(message).AppendLine();
      }
      try
      {
        // Runs after this level's files, giving each subdirectory the per-entry share computed
        // above, or 0 if listing failed.
        foreach (var directory in directories)
          CollectLogs(builder, directory, limit);
      }
      catch (System.Exception ex)
      {
        var message = "!!! FAILED PROCESSING LOG DIRECTORIES IN " + path + " (" + ex.Message + ") !!!";
        builder.AppendLine(message).AppendLine();
      }
    }

    public static void SetUserContactInfo(String userId, String email)
    {
      UserId = userId;
      Email = email;
    }
  }
}
