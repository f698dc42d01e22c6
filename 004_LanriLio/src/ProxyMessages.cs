/*
 * Defines the proxy command and response messages: enabling and disabling a proxy device, starting
 * and stopping a proxy, and getting, adding and removing proxy maps. Each command names its reply
 * class through ResponseType and has two constructors: one reads its fields from an incoming
 * message's Data, and one takes from and to for an outgoing command. Every response gets ProxyId
 * through ProxyResponseBase, either copied from a command or read back out of a message. Field
 * names are not written here; each is fetched from ResourceStrings.Lookup by a numeric index.
 */
using System;
using LanriLio;
using Newtonsoft.Json.Linq;

/// <summary>
/// Base for proxy responses that carries the ProxyId value from the command or from the message
/// data.
/// </summary>
internal abstract class ProxyResponseBase : Response2
{
    public string ProxyId { get; set; }

    /// <summary>
    /// Copies ProxyId from the command so the response reports the same value it was asked with.
    /// </summary>
    public ProxyResponseBase(ProxyCommandBase command) : base(command)
    {
        ProxyId = command.ProxyId;
    }

    /// <summary>
    /// Reads ProxyId from the message data; the cast yields null when the key is absent.
    /// </summary>
    public ProxyResponseBase(Message message) : base(message)
    {
        ProxyId = (string)message.Data[ResourceStrings.Lookup(6197)];
    }
}

internal sealed class EnableProxyDeviceCommand : ProxyCommandBase
{
    public const string CommandName = "enableProxyDeviceCommand";
    /// <summary>
    /// Names the class that answers this command; each command type overrides it with its own
    /// matching response.
    /// </summary>
    protected override Type ResponseType => typeof(EnableProxyDeviceResponse);

    public EnableProxyDeviceCommand(Message message) : base(message) { }
    /// <summary>
    /// Only from and to are supplied here; the third base argument is a fixed lookup index, and
    /// that index differs for each command type.
    /// </summary>
    public EnableProxyDeviceCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(284)) { }
}

internal sealed class EnableProxyDeviceResponse : ProxyResponseBase
{
    public const string ResponseName = "enableProxyDeviceResponse";

    public EnableProxyDeviceResponse(EnableProxyDeviceCommand command) : base(command) { }
    public EnableProxyDeviceResponse(Message dictionary) : base(dictionary) { }
}

internal sealed class DisableProxyDeviceCommand : ProxyCommandBase
{
    public const string CommandName = "disableProxyDeviceCommand";
    protected override Type ResponseType => typeof(DisableProxyDeviceResponse);

    public DisableProxyDeviceCommand(Message message) : base(message) { }
    public DisableProxyDeviceCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(309)) { }
}

internal sealed class DisableProxyDeviceResponse : ProxyResponseBase
{
    public const string ResponseName = "disableProxyDeviceResponse";

    public DisableProxyDeviceResponse(DisableProxyDeviceCommand command) : base(command) { }
    public DisableProxyDeviceResponse(Message dictionary) : base(dictionary) { }
}

internal sealed class StartProxyCommand : ProxyCommandBase
{
    public const string CommandName = "startProxyCommand";

    public string ClientId { get; private set; }
    public string SourceHost { get; private set; }
    public string TargetHost { get; private set; }
    public string TargetPort { get; private set; }

    protected override Type ResponseType => typeof(StartProxyResponse);

    /// <summary>
    /// Fields are read once, at construction; a later change to Data does not update them.
    /// </summary>
    public StartProxyCommand(Message message) : base(message)
    {
        ClientId = (string)Data[ResourceStrings.Lookup(1427)];
        SourceHost = (string)Data[ResourceStrings.Lookup(9095)];
        // TargetHost is read with the same lookup index that the map commands use for MapId.
        TargetHost = (string)Data[ResourceStrings.Lookup(9142)];
        // TargetPort stays a string as carried in the message; it is not parsed or range-checked
        // here.
        TargetPort = (string)Data[ResourceStrings.Lookup(12518)];
    }

    public StartProxyCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(2191)) { }
}

internal sealed class StartProxyResponse : ProxyResponseBase
{
    public const string ResponseName = "startProxyResponse";

    public StartProxyResponse(StartProxyCommand command) : base(command) { }
    public StartProxyResponse(Message message) : base(message) { }
}

internal sealed class StopProxyCommand : ProxyCommandBase
{
    public const string CommandName = "stopProxyCommand";
    public string ClientId { get; private set; }
    protected override Type ResponseType => typeof(StopProxyResponse);

    public StopProxyCommand(Message message) : base(message)
    {
        // ClientId uses the same key index as StartProxyCommand, so a stop names its client the
        // same way a start does.
        ClientId = (string)Data[ResourceStrings.Lookup(1427)];
    }
    public StopProxyCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(2237)) { }
}

internal sealed class StopProxyResponse : ProxyResponseBase
{
    public const string ResponseName = "stopProxyResponse";

    /// <summary>
    /// Built from another proxy response, not from a StopProxyCommand: that response is cast to a
    /// Message and its ProxyId is read back out of its data.
    /// </summary>
    public StopProxyResponse(ProxyResponseBase response) : base((Message)response) { }
    public StopProxyResponse(Message dictionary) : base(dictionary) { }
}

internal sealed class GetProxyMapCommand : ProxyCommandBase
{
    public const string CommandName = "getProxyMapCommand";
    public string MapId { get; private set; }
    protected override Type ResponseType => typeof(GetProxyMapResponse);

    public GetProxyMapCommand(Message message) : base(message)
    {
        // Only MapId is read; the map content itself is returned in the response's MapData.
        MapId = (string)Data[ResourceStrings.Lookup(9142)];
    }
    public GetProxyMapCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(2258)) { }
}

internal sealed class GetProxyMapResponse : ProxyResponseBase
{
    public const string ResponseName = "getProxyMapResponse";

    /// <summary>
    /// Stays null until assigned.
    /// </summary>
    public string MapData { get; set; }

    public GetProxyMapResponse(GetProxyMapCommand command) : base(command) { }

    public GetProxyMapResponse(Message message) : base(message) { }

    /// <summary>
    /// Adds this type's MapData into the nested object under the data key written by the base
    /// serializer.
    /// </summary>
    protected override JObject ToJson()
    {
        // base.ToJson must have put a JSON object under the data key, because the next statement
        // casts that entry and writes MapData into it; a null MapData is written as a JSON null.
        JObject json = base.ToJson();

        ((JObject)json[ResourceStrings.Lookup(6174)])[ResourceStrings.Lookup(9148)] = MapData;

        return json;
    }
}

internal sealed class AddProxyMapCommand : ProxyCommandBase
{
    public const string CommandName = "addProxyMapCommand";
    /// <summary>
    /// Unlike the other commands, these setters are public, so a caller can fill them on a command
    /// built with the from/to constructor.
    /// </summary>
    public string MapId { get; set; }
    public string MapData { get; set; }
    protected override Type ResponseType => typeof(AddProxyMapResponse);

    public AddProxyMapCommand(Message message) : base(message)
    {
        MapId = (string)Data[ResourceStrings.Lookup(9142)];
        // MapData uses the same key index that GetProxyMapResponse.ToJson writes to, so map
        // content travels under one field name in both directions.
        MapData = (string)Data[ResourceStrings.Lookup(9148)];
    }
    public AddProxyMapCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(2241)) { }
}

internal sealed class AddProxyMapResponse : ProxyResponseBase
{
    public const string ResponseName = "addProxyMapResponse";
    /// <summary>
    /// Carries only ProxyId; the command's MapId and MapData are not copied into the reply.
    /// </summary>
    public AddProxyMapResponse(AddProxyMapCommand command) : base(command) { }
    public AddProxyMapResponse(Message message) : base(message) { }
}


internal sealed class RemoveProxyMapCommand : ProxyCommandBase
{
    public const string CommandName = "removeProxyMapCommand";
    public string MapId { get; set; }
    protected override Type ResponseType => typeof(RemoveProxyMapResponse);

    public RemoveProxyMapCommand(Message message) : base(message)
    {
        // MapId is read with the same key index as in the get and add map commands.
        MapId = (string)Data[ResourceStrings.Lookup(9142)];
    }
    public RemoveProxyMapCommand(string from, string to) : base(from, to, /* requestid */ ResourceStrings.Lookup(2292)) { }
}

internal sealed class RemoveProxyMapResponse : ProxyResponseBase
{
    public const string ResponseName = "removeProxyMapResponse";
    /// <summary>
    /// Like the other map responses, this reply carries only ProxyId back to the sender.
    /// </summary>
    public RemoveProxyMapResponse(RemoveProxyMapCommand command) : base(command) { }
    public RemoveProxyMapResponse(Message message) : base(message) { }
}
