/*
 * Declares the abstract MessageCommand and CommandResponse bases, which only pass their
 * constructor arguments to Request2 and Response2. On top of them it defines a capability-update
 * command and its response. Unlike the other commands, this one reads its UUID as a string. Its
 * capabilities are kept as a set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Serilog;
using LanriLio;

internal abstract class MessageCommand : Request2
{
    public MessageCommand(Message msg) : base(msg)
    {
    }
}

internal abstract class CommandResponse : Response2
{
    public CommandResponse(MessageCommand command) : base(command)
    {
    }
}

class UpdateLocalInputCapabilitiesCommand : MessageCommand
{
    public new const string CommandName = "updateLocalInputCapabilitiesCommand";
    /// <summary>
    /// ResponseType links this command to UpdateLocalInputCapabilitiesResponse.
    /// </summary>
    protected override System.Type ResponseType => typeof(UpdateLocalInputCapabilitiesResponse);

    public string UUID { get; private set; }
    public HashSet<string> Capabilities { get; private set; }

    public UpdateLocalInputCapabilitiesCommand(Message msg) : base(msg)
    {
        // The UUID is kept as a string here, while the start and set commands cast it to long.
        UUID = (string)msg.Data[fields.UUID];
        Capabilities = msg.Data[fields.CAPABILITIES].ToObject<HashSet<string>>();
    }

    protected override JObject ToJson()
    {
        // die Basisklasse wird eingegliedert
        JObject obj = base.ToJson();
        // das Data-Objekt kann direkt referenziert werden
        var data = obj[fields.DATA] as JObject;
        // Capabilities wird ueberschrieben
        data[fields.CAPABILITIES] = new JArray((object[])Capabilities.ToArray());
        // Each capability becomes one array element, in HashSet enumeration order, which is not
        // guaranteed to be stable.
        data[fields.UUID] = UUID;
        return obj;
    }
}

sealed class UpdateLocalInputCapabilitiesResponse : CommandResponse
{
    public new const string CommandName = "updateLocalInputCapabilitiesResponse";
    public UpdateLocalInputCapabilitiesResponse(UpdateLocalInputCapabilitiesCommand uldfmCmd) : base(uldfmCmd)
    {
    }
}
