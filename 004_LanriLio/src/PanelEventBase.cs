using Newtonsoft.Json.Linq;
using LanriLio;
using LanriLio.Droid;

/// <summary>
/// Base for events sent out from a panel. The panel id is kept in IsFrozen and written back as the
/// data source field.
/// </summary>
class PanelEventBase : Outgoing
{
    public string IsFrozen { get; protected set; }

    public PanelEventBase(string src, string type)
        : base(ResourceStrings.Lookup(6178), ResourceStrings.Lookup(6186) + src, type, null)
    {
        IsFrozen = src;
    }

    public PanelEventBase(Message message)
        : base(message)
    {
        // When copying from another panel event, its id is taken over directly and the payload is
        // not parsed.
        if (message is PanelEventBase panelEvent)
        {
            IsFrozen = panelEvent.IsFrozen;
            return;
        }

        // Without a source field, the id is the second dot-separated part of Dst. For example,
        // "x.p1.y" gives "p1". A Dst with no dot throws.
        IsFrozen = message.Data[Constants.Field_Src] != null
            ? (string)message.Data[Constants.Field_Src]
            : message.Dst.Split('.')[1];
    }

    protected override JObject ToJson()
    {
        var message = base.ToJson();
        ((JObject)message[Constants.Field_Data])[Constants.Field_Src] = IsFrozen;
        return message;
    }
}
