using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// An event sent out unasked, from a source under a type (and to a destination when given), or a
/// copy of another message addressed to a new destination.
/// </summary>
public class Outgoing : Message
{
    /// <summary>When set, the queue that carries this message hands it to Handler instead of its own callback.</summary>
    public Func<Outgoing, Task> Handler { get; set; }

    public Task Send() => Handler(this);

    public Outgoing(string src, string type) : base(2, src, null, type) { }

    public Outgoing(string src, string dst, string type, JObject data) : base(2, src, dst, type, data) { }

    public Outgoing(string dst, Message message) : base(message.Format, message.Src, dst, message.Type, (JObject)message.GetJson()[FIELD_DATA]) { }

    public Outgoing(Message message) : base(message) { }
}
