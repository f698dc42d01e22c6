using Newtonsoft.Json;
using LanriLio;

/// <summary>
/// An edge message numbered for the encrypted session: its sequence and routing key are set, and
/// its data travel encrypted (DataEnc) made from PlainText, the data's JSON.
/// </summary>
internal class SequencedMessage : Message
{
    public SequencedMessage(Message message, string routingKey, ulong sequence) : base(message)
    {
        Key = routingKey;
        Sequence = sequence;
    }

    public string PlainText => Data.ToString(Formatting.None);
}
