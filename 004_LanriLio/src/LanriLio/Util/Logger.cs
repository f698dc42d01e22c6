/*
 * Wraps Serilog loggers so that every message is prefixed with a process-wide bridge id and a
 * per-instance tag. GetInstance finds or builds one Serilog pipeline per file name in a static
 * cache, under a lock, and returns a new lightweight wrapper around it. CloseAndFlush disposes the
 * cached pipelines and empties the cache. Each pipeline writes to the Android log and,
 * asynchronously, to a size-rolled file under the cache root. The level methods are marked
 * Conditional, so calls to them disappear from callers compiled without a matching symbol.
 */
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;

namespace LanriLio.Util
{
    public class Logger
    {
        /// <summary>
        /// Keyed by file name, so all wrappers for the same file share one pipeline. It is also the
        /// lock object for GetInstance and CloseAndFlush.
        /// </summary>
        private static Dictionary<string, ILogger> loggers = new Dictionary<string, ILogger>();
        /// <summary>
        /// Shared by every Logger instance and read on each log call, so a change affects messages
        /// from all tags at once. Until it is set, messages carry [Null].
        /// </summary>
        private static string currentBridgeId = "Null";
        public static string BridgeId
        {
            get { return currentBridgeId; }
            set { currentBridgeId = value; }
        }
        private string tag;

        public string Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        private ILogger logger;

        /// <summary>
        /// A repeated file name reuses the cached pipeline. The first call for a name creates the
        /// directory and the file sink. The tag only affects the wrapper returned.
        /// </summary>
        public static Logger GetInstance(string tag, string fileName = "LanriLio.txt")
        {
            lock (loggers)
            {
                ILogger loggerImpl;
                if (!loggers.TryGetValue(fileName, out loggerImpl))
                {
                    loggerImpl = CreateLoggerImpl(fileName);
                    loggers[fileName] = loggerImpl;
                }

                return new Logger(tag, loggerImpl);
            }
        }

        /// <summary>
        /// This flushes the static Log logger and disposes the loggers built by CreateLoggerImpl,
        /// which flushes their async file buffers.
        /// </summary>
        public static void CloseAndFlush()
        {
            lock (loggers)
            {
                foreach (ILogger l in loggers.Values)
                {
                    System.IDisposable d = l as System.IDisposable;
                    if (d != null)
                    {
                        d.Dispose();
                    }
                }
                // Clearing the cache makes the next GetInstance build fresh pipelines. Wrappers
                // handed out earlier still point at the disposed pipelines, so fetch them again
                // after this call.
                loggers.Clear();
            }
            Log.CloseAndFlush();
        }

        /// <summary>
        /// Same as assigning BridgeId, and the assignment takes no lock.
        /// </summary>
        public static void SetBridgeId(string bridgeId)
        {
            Logger.BridgeId = bridgeId;
        }

        private static ILogger CreateLoggerImpl(string fileName)
        {
            // Runs before the file sink is configured so that the log file's folder exists.
            // CreateDirectory does nothing if the folder is already there.
            Directory.CreateDirectory(StoragePaths.CacheRoot);
            
            // The Android sink passes Information and above, while the overall minimum is Debug.
            // As a result, Debug lines reach only the file and Verbose lines are dropped by every
            // sink. The file rolls at 2097152 bytes (2 MiB) and keeps at most two files. Writes go
            // through a background queue, which is why disposal is needed to flush them.
            return new LoggerConfiguration()
                .Enrich.WithProperty("AssemblyVersion", "1.0.0")
                .Enrich.WithProcessId()
                .Enrich.WithThreadId()
                .WriteTo.AndroidLog(LogEventLevel.Information, ResourceStrings.Get(14985))
                .WriteTo.Async(a => a.File(System.IO.Path.Combine(StoragePaths.CacheRoot, fileName),
                    outputTemplate: ResourceStrings.Get(15041),
                    fileSizeLimitBytes: 2097152L,
                    rollOnFileSizeLimit: true,
                    retainedFileCountLimit: 2))
                .MinimumLevel.Debug()
                .CreateLogger();
        }

        private Logger(string tag, ILogger inst)
        {
            Tag = tag;
            logger = inst;
        }

        /// <summary>
        /// A call compiles in only when the caller defines one of the listed symbols, and its
        /// arguments are skipped with it. Each more detailed symbol is also listed on every less
        /// detailed level. For example, defining TALRATIX_LOG_INFO keeps Info, Warning, Error and
        /// Fatal calls and strips Verbose and Debug calls.
        /// </summary>
        [Conditional("TALRATIX_LOG_VERBOSE")]
        public void Verbose(string value)
        {
            // With BridgeId B1 and tag Net, Verbose("up") sends "[B1][Net] up".
            logger.Verbose("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG")]
        public void Debug(string value)
        {
            // Serilog still parses the built string as a message template, so braces inside value
            // are read as placeholders.
            logger.Debug("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO")]
        public void Info(string value)
        {
            logger.Information("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING")]
        public void Warning(string value)
        {
            logger.Warning("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR")]
        public void Error(string value)
        {
            logger.Error("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR"), Conditional("TALRATIX_LOG_FATAL")]
        public void Fatal(string value)
        {
            logger.Fatal("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE")]
        public void Verbose(object value)
        {
            // A null value concatenates as an empty string; any other object contributes its
            // ToString result.
            logger.Verbose("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG")]
        public void Debug(object value)
        {
            logger.Debug("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO")]
        public void Info(object value)
        {
            logger.Information("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING")]
        public void Warning(object value)
        {
            logger.Warning("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR")]
        public void Error(object value)
        {
            logger.Error("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR"), Conditional("TALRATIX_LOG_FATAL")]
        public void Fatal(object value)
        {
            logger.Fatal("[" + BridgeId + "]" + "[" + Tag + "] " + value);
        }

        [Conditional("TALRATIX_LOG_VERBOSE")]
        public void Verbose(string format, params object[] args)
        {
            // string.Format runs before Serilog sees the message. A null format, or a placeholder
            // index beyond args, throws instead of logging.
            logger.Verbose("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG")]
        public void Debug(string format, params object[] args)
        {
            logger.Debug("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO")]
        public void Info(string format, params object[] args)
        {
            logger.Information("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING")]
        public void Warning(string format, params object[] args)
        {
            logger.Warning("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR")]
        public void Error(string format, params object[] args)
        {
            logger.Error("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }

        [Conditional("TALRATIX_LOG_VERBOSE"), Conditional("TALRATIX_LOG_DEBUG"), Conditional("TALRATIX_LOG_INFO"), Conditional("TALRATIX_LOG_WARNING"), Conditional("TALRATIX_LOG_ERROR"), Conditional("TALRATIX_LOG_FATAL")]
        public void Fatal(string format, params object[] args)
        {
            logger.Fatal("[" + BridgeId + "]" + "[" + Tag + "] " + string.Format(format, args));
        }
    }
}
