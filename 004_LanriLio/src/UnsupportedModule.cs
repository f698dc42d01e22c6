/// <summary>
/// Registers three syscall names whose handlers ignore their arguments and always throw a
/// LanriLioException wrapping a ScriptFailure, each with its own looked-up message, so a script
/// calling any of them gets an error rather than a value.
/// </summary>
internal class UnsupportedModule : TokenValidator
{
    public UnsupportedModule(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46973), this.RejectCallOne);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46956), this.RejectCallTwo);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43166), this.RejectCallThree);
    }

    private Newtonsoft.Json.Linq.JToken RejectCallOne(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        throw new LanriLioException(new ScriptFailure(ResourceStrings.Lookup(43148)));
    }

    private Newtonsoft.Json.Linq.JToken RejectCallTwo(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        throw new LanriLioException(new ScriptFailure(ResourceStrings.Lookup(43224)));
    }

    private Newtonsoft.Json.Linq.JToken RejectCallThree(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        throw new LanriLioException(new ScriptFailure(ResourceStrings.Lookup(43242)));
    }

}
