using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// An event sent out unasked: from a source to a destination, named by the class's *EventName
/// constant, or a copy of another message addressed to a new destination.
/// </summary>
public class Outgoing : Message
{
    public Outgoing(string src, string dst) : base(2, src, dst, null)
    {
        Type = Request2.DeclaredName(GetType());
    }

    public Outgoing(string src, string dst, string type, JObject data) : base(2, src, dst, type, data) { }

    public Outgoing(string dst, Message message) : base(message.Format, message.Src, dst, message.Type, (JObject)message.GetJson()[FIELD_DATA]) { }

    public Outgoing(Message message) : base(message) { }
}
