using Newtonsoft.Json.Linq;
using LanriLio.Adapters;

/// <summary>
/// The script's storage calls (clear, get, remove, set) on the session's JsonCache; keys and
/// values must be strings.
/// </summary>
internal class StorageSyscalls : TokenValidator
{
    public StorageSyscalls(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ApiNames.ClearStorageApi, this.Clear);
        client.Transport.RegisterSyscall(ApiNames.GetStorageAttrApi, this.Get);
        client.Transport.RegisterSyscall(ApiNames.RemoveStorageAttrApi, this.Remove);
        client.Transport.RegisterSyscall(ApiNames.SetStorageAttrApi, this.Set);
    }

    /// <summary>
    /// Null past the end of the arguments, so a short list reaches the Require checks instead of an
    /// index error.
    /// </summary>
    private static JToken Arg(JToken[] args, int index)
    {
        return args.Length > index ? args[index] : null;
    }

    /// <summary>
    /// Takes no arguments; any given are ignored.
    /// </summary>
    private JToken Clear(object self, JToken[] args)
    {
        context.Storage.Clear();
        return JValue.CreateUndefined();
    }

    private JToken Get(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        return context.Storage.Get((string)args[0]);
    }

    private JToken Remove(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        context.Storage.Remove((string)args[0]);
        return JValue.CreateUndefined();
    }

    private JToken Set(object self, JToken[] args)
    {
        RequireKey(Arg(args, 0));
        RequireValue(Arg(args, 1));
        context.Storage.Set((string)args[0], (string)args[1]);
        return JValue.CreateUndefined();
    }
}
