/*
 * Parses discovery enable and disable commands from incoming messages, builds their paired
 * responses, and serializes an info-update event. EnableDiscoveryCommand reads a UID, an optional
 * peripheral selector and optional headers from the message data. EnableDiscoveryResponse is built
 * from that command and copies its headers. It is then filled with locally discovered peripherals
 * before serialization. When headers are present, they override each peripheral's identity fields
 * in the response JSON. Each class adds its own fields to the JSON its base class produces.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using LanriLio;
using LanriLio.Bridge.Protocols;

internal abstract class DiscoveryCommandBase : Request2
{

    public DiscoveryCommandBase(Message message) : base(message)
    {
    }
}

internal sealed class EnableDiscoveryCommand : DiscoveryCommandBase
{
    public const string CommandName = "enableDiscoveryCommand";

    public string UID { get; private set; }
    public List<string> Peripherals { get; private set; }
    public SortedJsonObject Options { get; private set; }
    public SortedJsonObject Headers { get; private set; }

    protected override System.Type ResponseType => typeof(EnableDiscoveryResponse);

    public EnableDiscoveryCommand(Message message) : base(message)
    {
        // One serializer with AxJsonConverter registered is shared by every ToObject call below,
        // so selector entries and headers are converted the same way.
        JsonSerializer jsonSerializer = new JsonSerializer();
        jsonSerializer.Converters.Add(new AxJsonConverter());

        UID = (string)message.Data["UID"];
        // The selector and both of its sub-keys are optional; a missing key leaves the matching
        // property null rather than empty.
        var peripherals = message.Data["peripheralSelector"];
        if (peripherals != null)
        {
            if (peripherals[ResourceStrings.Lookup(9084)] != null)
            {
                Peripherals = peripherals[ResourceStrings.Lookup(9084)].ToObject<List<string>>(jsonSerializer);
            }
            if (peripherals[ResourceStrings.Lookup(9064)] != null)
            {
                Options = peripherals[ResourceStrings.Lookup(9064)].ToObject<SortedJsonObject>(jsonSerializer);
            }
        }

        if (message.Data["headers"] != null)
        {
            var headers = message.Data["headers"];
            Headers = headers.ToObject<SortedJsonObject>(jsonSerializer);
        }
    }
}

internal sealed class EnableDiscoveryResponse : Response2
{
    public const string ResponseName = "enableDiscoveryResponse";

    public List<LocalDiscoveryInfo> DiscoveredPeripherals { get; set; }
    private SortedJsonObject Headers { get; set; }

    public EnableDiscoveryResponse(EnableDiscoveryCommand sdc) : base(sdc)
    {
        DiscoveredPeripherals = new List<LocalDiscoveryInfo>();
        // Headers are kept from the command so ToJson can stamp them onto each peripheral later; a
        // command without headers leaves this null.
        Headers = sdc.Headers;
    }

    protected override JObject ToJson()
    {
        JObject jo = base.ToJson();
        JObject json = (JObject)jo[FIELD_DATA];
        JArray discoveredLocally = new JArray();
        foreach (LocalDiscoveryInfo info in DiscoveredPeripherals)
        {
            JObject obj = info.ToJson();
            // With headers, UID and peripheralID are replaced first and peripheralReference is
            // rebuilt afterwards, so the reference encodes the header values; each entry must then
            // carry a peripheral object.
            if (Headers != null)
            {
                obj["peripheral"]["UID"] = Headers["UID"];
                obj["peripheral"]["peripheralID"] = Headers["peripheralID"];
                obj["peripheralReference"] = BridgeDiscoveryService.SerializeRequest(new SortedJsonObject((JObject)obj["peripheral"]));
            }
            discoveredLocally.Add(obj);
        }
        // An empty DiscoveredPeripherals list still writes an empty array.
        json["discoveredPeripherals"] = discoveredLocally;
        return jo;
    }
}

internal sealed class DisableDiscoveryCommand : DiscoveryCommandBase
{
    public const string CommandName = "disableDiscoveryCommand";

    protected override System.Type ResponseType => typeof(DisableDiscoveryResponse);

    public DisableDiscoveryCommand(Message message) : base(message)
    {
    }
}

internal sealed class DisableDiscoveryResponse : Response2
{
    public const string ResponseName = "disableDiscoveryResponse";

    public DisableDiscoveryResponse(DisableDiscoveryCommand ddc) : base(ddc)
    { }
}

internal class LanriLioInfoUpdateEvent : Outgoing
{

    public const string EventName = "lanriLioInfoUpdateEvent";
    private JObject lanriLioInfo;

    public LanriLioInfoUpdateEvent(string uid, JObject info) : base(uid, EventName)
    {
        LanriLioInfo = info;
    }

    public JObject LanriLioInfo
    {
        get
        {
            return this.lanriLioInfo;
        }
        private set
        {
            this.lanriLioInfo = value;
        }
    }

    protected override JObject ToJson()
    {
        // Expects the base JSON to hold a message object, and places the info object inside it as
        // lanriLioInfo.
        JObject jo = base.ToJson();
        (jo["message"] as JObject)["lanriLioInfo"] = LanriLioInfo;
        return jo;
    }
}
