using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

/// <summary>
/// The script's soft panel calls: the panel definitions, and reading and setting a variable's
/// value. A value set is checked against the variable's definition, stored and sent to the
/// variable's subscribers.
/// </summary>
internal class StoreHandlers : TokenValidator
{
    public StoreHandlers(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.GetSoftPanelDefApi, this.GetDefinition);
        client.Transport.RegisterSyscall(ApiNames.GetSoftPanelPVarApi, this.GetValue);
        client.Transport.RegisterSyscall(ApiNames.SetSoftPanelPVarApi, this.SetValue);
    }

    private static JToken Arg(JToken[] args, int index)
    {
        return args.Length > index ? args[index] : null;
    }

    private JToken GetDefinition(object self, JToken[] args)
    {
        return (JToken)context.Sessions.GetPermissions() ?? JValue.CreateUndefined();
    }

    private JToken GetValue(object self, JToken[] args)
    {
        RequireStringAndKey(Arg(args, 0), Arg(args, 1));
        return context.Sessions.GetSubscription((string)args[0], (string)args[1]).Value;
    }

    private JToken SetValue(object self, JToken[] args)
    {
        RequireStringAndKey(Arg(args, 0), Arg(args, 1));
        JToken value = Arg(args, 2) ?? JValue.CreateNull();
        JsonPathValidator.SetValueAt(context.Sessions.GetPermissions(), (string)args[0], (string)args[1], value);
        context.Sessions.SendUpdate((string)args[0], (string)args[1], value, true, true);
        return JValue.CreateUndefined();
    }
}
