/*
 * Registers the script's info, warn and error log calls on the client's transport and turns each
 * call into one AdapterLogEvent carrying the text. The event is sent on a background task, so the
 * call returns at once without waiting for delivery.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

/// <summary>
/// The script's log calls (info, warn, error): each sends one AdapterLogEvent with the text, which
/// must be a string.
/// </summary>
internal class LoggingHandlers : TokenValidator
{
    public LoggingHandlers(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.AdapterLogInfoApi, (self, args) => this.Log(AdapterLogSeverity.Info, args));
        client.Transport.RegisterSyscall(ApiNames.AdapterLogWarnApi, (self, args) => this.Log(AdapterLogSeverity.Warn, args));
        client.Transport.RegisterSyscall(ApiNames.AdapterLogErrorApi, (self, args) => this.Log(AdapterLogSeverity.Error, args));
    }

    private JToken Log(AdapterLogSeverity severity, JToken[] args)
    {
        // With no arguments, null goes to RequireString instead of reading past the array.
        JToken text = args.Length > 0 ? args[0] : null;
        RequireString(text);
        // The send runs on the thread pool and is not awaited, so returning Undefined does not
        // mean the event was delivered.
        TaskExtensions2.ObserveExceptions(Task.Run(() => context.SendAsync(new AdapterLogEvent(context.TopicRoot, context.Prefix) {
            Severity = severity,
            LogText = (string)text
        })), true);
        return JValue.CreateUndefined();
    }
}
