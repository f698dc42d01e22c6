// Stand-in for the Serilog sink that writes to the Android log (Serilog.Sinks.Xamarin's AndroidLog): events go
// to the stand-in's Android.Util.Log under the given tag.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class AndroidLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AndroidLog(this LoggerSinkConfiguration sinkConfiguration, LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum, string tag = null)
            => sinkConfiguration.Sink(new AndroidLogSink(tag ?? "Serilog"), restrictedToMinimumLevel);

        sealed class AndroidLogSink : ILogEventSink
        {
            readonly string _tag;
            public AndroidLogSink(string tag) { _tag = tag; }
            public void Emit(LogEvent e)
            {
                var msg = e.RenderMessage() + (e.Exception == null ? "" : "\n" + e.Exception);
                switch (e.Level)
                {
                    case LogEventLevel.Verbose: Android.Util.Log.Verbose(_tag, msg); break;
                    case LogEventLevel.Debug: Android.Util.Log.Debug(_tag, msg); break;
                    case LogEventLevel.Information: Android.Util.Log.Info(_tag, msg); break;
                    case LogEventLevel.Warning: Android.Util.Log.Warn(_tag, msg); break;
                    default: Android.Util.Log.Error(_tag, msg); break;
                }
            }
        }
    }
}
