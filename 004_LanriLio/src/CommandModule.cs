/// <summary>
/// Registers five syscall handlers on the client's transport: one returns a token string, and two
/// set/clear pairs share the Schedule and Cancel helpers, differing only in the allow_promises flag
/// they pass. Schedule checks arguments, session state and a pending-timer cap before handing
/// callback, delay and rewritten extra arguments to the context's HeartbeatTimer; Cancel
/// unregisters an integer id from it.
/// </summary>
internal class CommandModule : TokenValidator
{
    public CommandModule(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43069), this.GetToken);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43052), this.ClearTimer);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43101), this.ClearTimerWithPromises);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43085), this.SetTimer);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(43132), this.SetTimerWithPromises);
    }

    private Newtonsoft.Json.Linq.JToken GetToken(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        // Builds the result at call time from a looked-up prefix and the context's current token.
        return (ResourceStrings.Lookup(43118) + context.Token);
    }

    private Newtonsoft.Json.Linq.JToken Cancel(Newtonsoft.Json.Linq.JToken[] args, bool allow_promises)
    {
        // A missing, null or non-integer id returns undefined without touching the timer, so a bad
        // clear is silently ignored.
        if ((args.Length < 1) || (args[0] == null) || (args[0].Type != Newtonsoft.Json.Linq.JTokenType.Integer))
        {
            return Newtonsoft.Json.Linq.JValue.CreateUndefined();
        }

        long ms = (long)args[0];
        context.HeartbeatTimer.Unregister(ms);

        return Newtonsoft.Json.Linq.JValue.CreateUndefined();
    }

    private Newtonsoft.Json.Linq.JToken Schedule(Newtonsoft.Json.Linq.JToken[] args, bool allow_promises)
    {
        if ((args.Length < 1) || (args[0] == null) || (args[0].Type != Newtonsoft.Json.Linq.JTokenType.Comment))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(46460)));
        }
        Newtonsoft.Json.Linq.JToken func = args[0];
        if ((args.Length < 2) || (args[1] == null) || ((args[1].Type != Newtonsoft.Json.Linq.JTokenType.Integer) && (args[1].Type != Newtonsoft.Json.Linq.JTokenType.Float)))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(43117)));
        }
        // Convert.ToInt32 rounds a Float delay half to even, so 1500.6 becomes 1501 and 2.5
        // becomes 2; a value outside the int range throws OverflowException.
        int ms = ((args[1].Type == Newtonsoft.Json.Linq.JTokenType.Float) ? System.Convert.ToInt32((double)args[1]) : (int)args[1]);
        // Throws only when all three states are off: no started session, no busy command and no
        // closing command.
        if ((!context.Sessions.IsStarted && !context.Commands.IsBusy && !context.Commands.IsClosing))
        {
            throw new LanriLioException(new ScriptFailure(ResourceStrings.Lookup(43396)));
        }
        if ((context.HeartbeatTimer.Count >= 100))
        {
            throw new LanriLioException(new ResourceLimitFailure(ResourceLimitFailure.ResourceLimitKind.Strings));
        }
        // Length is at least zero because the delay check above guarantees two arguments.
        Newtonsoft.Json.Linq.JToken[] new_args = new Newtonsoft.Json.Linq.JToken[(args.Length - 2)];

        for (int j = 2; (j < args.Length); j += 1)
        {
            // A Comment-typed extra argument is stored as a transport variable under a fresh GUID
            // key and replaced by a Comment token of a prefix plus that key; other tokens pass
            // through as they are.
            if (args[j].Type == Newtonsoft.Json.Linq.JTokenType.Comment)
            {
                string key = System.Guid.NewGuid().ToString();
                context.Transport.SetVariable(key, args[j]);
                new_args[(j - 2)] = Newtonsoft.Json.Linq.JValue.CreateComment((ResourceStrings.Lookup(45079) + key));
            }
            else
            {
                new_args[(j - 2)] = args[j];
            }
        }
        return context.HeartbeatTimer.Register(func, new_args, ms, allow_promises);
    }

    private Newtonsoft.Json.Linq.JToken SetTimer(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        return this.Schedule(args, false);
    }

    private Newtonsoft.Json.Linq.JToken ClearTimer(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        return this.Cancel(args, false);
    }

    private Newtonsoft.Json.Linq.JToken SetTimerWithPromises(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        return this.Schedule(args, true);
    }

    private Newtonsoft.Json.Linq.JToken ClearTimerWithPromises(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        return this.Cancel(args, true);
    }

}
