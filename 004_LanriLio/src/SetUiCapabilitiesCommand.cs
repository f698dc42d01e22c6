/*
 * Reads a UI capability announcement from a message's data: a numeric UUID and a set of capability
 * strings. ToJson writes both back into the data object produced by the base class. No response
 * type is declared for this command.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using LanriLio;

class SetUiCapabilitiesCommand : MessageCommand
{
    public new const string CommandName = "setUiCapabilitiesCommand";

    protected override Type ResponseType => null;

    public long UUID { get; private set; }
    public HashSet<string> Capabilities { get; private set; }

    public SetUiCapabilitiesCommand(Message msg) : base(msg)
    {
        UUID = (long)msg.Data[fields.UUID];
        // The HashSet collapses duplicate capability names, so ["a","a","b"] is stored as two
        // entries.
        Capabilities = msg.Data[fields.CAPABILITIES].ToObject<HashSet<string>>();
    }

    protected override JObject ToJson()
    {
        // die Basisklasse wird eingegliedert
        JObject obj = base.ToJson();
        // das Data-Objekt kann direkt referenziert werden
        var data = obj[fields.DATA] as JObject;
        // UUID und Capabilities werde nachgezogen
        data[fields.UUID] = UUID;
        data[fields.CAPABILITIES] = new JArray(Capabilities);
        return obj;
    }
}
