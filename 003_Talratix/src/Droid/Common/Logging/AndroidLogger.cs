using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Serilog;
using Talratix.ViewModel;

namespace Talratix.Droid.Common.Logging
{
    /// <summary>
    /// The app's Serilog set-up: a daily log file under the app's files folder, written in the
    /// background. Feedback attaches the kept files.
    /// </summary>
    internal static class AndroidLogger
    {
        private const string LogFolderName = "logs";
        private const string LogFileName = "talratix-.log";
        private const int RetainedFileCount = 5;

        private static string _logFolder;

        public static void InitializeLogging(Context context)
        {
            _logFolder = Path.Combine(context.FilesDir.AbsolutePath, LogFolderName);
            Directory.CreateDirectory(_logFolder);

            // shared: the files stay readable while the logger holds them, for attaching.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.Async(sink => sink.File(Path.Combine(_logFolder, LogFileName),
                    rollingInterval: RollingInterval.Day, retainedFileCountLimit: RetainedFileCount, shared: true))
                .CreateLogger();
        }

        /// <summary>
        /// Hands each log file to the receiver, oldest first; without InitializeLogging there is
        /// nothing to attach.
        /// </summary>
        public static async Task AttachAllLogsToReceiverAsync(FileReceiver receiver, CancellationToken ctoken)
        {
            if (_logFolder == null || !Directory.Exists(_logFolder))
            {
                return;
            }

            foreach (var path in Directory.GetFiles(_logFolder).OrderBy(p => p))
            {
                ctoken.ThrowIfCancellationRequested();
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    await receiver.AddTextFileAsync(Path.GetFileName(path), stream, ctoken);
                }
            }
        }
    }
}
