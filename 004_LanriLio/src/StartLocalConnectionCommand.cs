/*
 * Defines a command that carries only a numeric client UUID, together with its response. The
 * command names that response as its ResponseType. The response adds nothing to the base
 * serialization.
 */
using Newtonsoft.Json.Linq;
using System;
using LanriLio;

class StartLocalConnectionCommand : MessageCommand
{
    public new const string CommandName = "startLocalConnectionCommand";
    protected override Type ResponseType => typeof(StartLocalConnectionResponse);

    public long UUID { get; private set; }

    public StartLocalConnectionCommand(Message msg) : base(msg)
    {
        // The explicit long cast requires the UUID entry to hold a value that converts to a
        // number.
        UUID = (long)msg.Data[MessageCommand.fields.UUID];
    }

    protected override JObject ToJson()
    {
        // die Basisklasse wird eingegliedert
        JObject obj = base.ToJson();
        // das Data-Objekt kann direkt referenziert werden
        var data = obj[fields.DATA] as JObject;
        // UUID wird ueberschrieben
        data[fields.UUID] = UUID;
        return obj;
    }
}

sealed class StartLocalConnectionResponse : CommandResponse
{
    public new const string CommandName = "startLocalConnectionResponse";
    public StartLocalConnectionResponse(StartLocalConnectionCommand slcCmd) : base(slcCmd)
    { }

    protected override JObject ToJson()
    {
        // The output is exactly the base CommandResponse JSON, with no extra fields.
        return base.ToJson();
    }
}
