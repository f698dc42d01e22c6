using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

/// <summary>
/// The script's soft panel connection calls: report the connection made or failed, and set the
/// watchdog's interval in milliseconds for the next time it is armed (negative: not armed).
/// </summary>
internal class RequestHandlers : TokenValidator
{
    public RequestHandlers(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.RequestSetConnectedApi, this.SetConnected);
        client.Transport.RegisterSyscall(ApiNames.RequestSetConnectionFailedApi, this.SetConnectionFailed);
        client.Transport.RegisterSyscall(ApiNames.SetSoftPanelConnectionTimeoutApi, this.SetConnectionTimeout);
    }

    private JToken SetConnected(object self, JToken[] args)
    {
        context.Sessions.SetConnected(true);
        return JValue.CreateUndefined();
    }

    private JToken SetConnectionFailed(object self, JToken[] args)
    {
        context.Sessions.SetConnected(false);
        return JValue.CreateUndefined();
    }

    private JToken SetConnectionTimeout(object self, JToken[] args)
    {
        if (args.Length < 1 || args[0] == null || (args[0].Type != JTokenType.Integer && args[0].Type != JTokenType.Float))
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43117)));
        context.Timeout = System.TimeSpan.FromMilliseconds((double)args[0]);
        return JValue.CreateUndefined();
    }
}
