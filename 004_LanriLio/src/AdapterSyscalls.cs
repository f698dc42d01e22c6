using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Adapters;

/// <summary>
/// The script's adapter calls: set (or with no function, remove) the listener the host calls under
/// a name, raise and clear the adapter's alert, and report devices found, lost and discovery
/// errors. Each report is one event sent from the session.
/// </summary>
internal class AdapterSyscalls : TokenValidator
{
    public AdapterSyscalls(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.SetListenerApi, this.SetListener);
        client.Transport.RegisterSyscall(ApiNames.SetSoftPanelAlertApi, this.SetAlert);
        client.Transport.RegisterSyscall(ApiNames.ClearSoftPanelAlertApi, this.ClearAlert);
        client.Transport.RegisterSyscall(ApiNames.DeviceFoundApi, this.DeviceFound);
        client.Transport.RegisterSyscall(ApiNames.DeviceLostApi, this.DeviceLost);
        client.Transport.RegisterSyscall(ApiNames.DiscoveryErrorApi, this.DiscoveryError);
    }

    /// <summary>
    /// Null for an index past the end, so a short argument list reaches the Require checks rather
    /// than failing on the array index.
    /// </summary>
    private static JToken Arg(JToken[] args, int index)
    {
        return args.Length > index ? args[index] : null;
    }

    /// <summary>
    /// Fire and forget: the syscall returns before the message is sent, and a send failure stays on
    /// the task instead of reaching the script.
    /// </summary>
    private void Send(Message message)
    {
        TaskExtensions2.ObserveExceptions(Task.Run(() => context.SendAsync(message)), true);
    }

    private JToken SetListener(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        // An absent or missing second argument removes the listener for the name instead of
        // setting one.
        if (JsonTokenHelper.IsMissing(Arg(args, 1)))
        {
            context.Transport.RemoveVariable((string)args[0]);
        }
        else
        {
            RequireComment(args[1]);
            context.Transport.SetVariable((string)args[0], args[1]);
        }
        return JValue.CreateUndefined();
    }

    private JToken SetAlert(object self, JToken[] args)
    {
        RequireKeyAndValue(Arg(args, 0), Arg(args, 1));
        AdapterAlertTypes type;
        try
        {
            type = args[0].ToObject<AdapterAlertTypes>();
        }
        catch (Newtonsoft.Json.JsonException)
        {
            throw new LanriLioException(new RangeFailure((string)args[0]));
        }
        Send(new AdapterAlertEvent(context.TopicRoot, context.Prefix) { AlertType = type, AlertText = (string)args[1] });
        return JValue.CreateUndefined();
    }

    private JToken ClearAlert(object self, JToken[] args)
    {
        Send(new AdapterClearAlertEvent(context.TopicRoot, context.Prefix));
        return JValue.CreateUndefined();
    }

    private JToken DeviceFound(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        RequireObject(Arg(args, 1));
        // Description is kept only when it is a string and Details only when it is an object; any
        // other type is dropped without error.
        Send(new ReportDiscoveredDeviceEvent(context.TopicRoot, context.Prefix) {
            DeviceId = (string)args[0],
            Device = new SortedJsonObject((JObject)args[1]),
            Description = Arg(args, 2)?.Type == JTokenType.String ? (string)args[2] : null,
            Details = Arg(args, 3) as JObject
        });
        return JValue.CreateUndefined();
    }

    private JToken DeviceLost(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        Send(new ReportUndiscoveredDeviceEvent(context.TopicRoot, context.Prefix) { DeviceId = (string)args[0] });
        return JValue.CreateUndefined();
    }

    private JToken DiscoveryError(object self, JToken[] args)
    {
        RequireValue(Arg(args, 0));
        Send(new DiscoveryErrorEvent(context.TopicRoot, context.Prefix) { Error = (string)args[0] });
        return JValue.CreateUndefined();
    }
}
