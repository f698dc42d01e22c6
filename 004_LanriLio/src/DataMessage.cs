/// <summary>
/// Base for messages carrying a read-only Value copied from the Lookup(11852) entry of the
/// message's Data; a non-string entry makes the cast throw.
/// </summary>
internal abstract class DataMessage : ProtocolMessageBase
{
    private string mValue;

    public DataMessage(LanriLio.Message message)
        : base(message)
    {
        this.Value = (string)message.Data[ResourceStrings.Lookup(11852)];
    }

    public string Value
    {
        get
        {
            return this.mValue;
        }
        private set
        {
            this.mValue = value;
        }
    }
}
