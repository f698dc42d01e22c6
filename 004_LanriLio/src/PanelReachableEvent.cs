/*
 * Builds the outgoing message reporting that a panel is reachable, carrying only the panel id,
 * which ToJson adds to the contents object made by the base Outgoing serializer.
 */
using Newtonsoft.Json.Linq;

internal sealed class PanelReachableEvent : Outgoing
{
    public const string hwPanelReachableEvent = "hwPanelReachableEvent";

    private string mHomeKitPanelId;

    public PanelReachableEvent(  string sender
                               , string homeKitPanelId)
        : base( sender
              , ResourceStrings.Lookup(3598))
    {
        this.HomeKitPanelId = homeKitPanelId;
    }

    public string HomeKitPanelId
    {
        get 
        {
            return this.mHomeKitPanelId;
        }
        private set
        {
            this.mHomeKitPanelId = value;
        }
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();

        JObject contents = json[ResourceStrings.Lookup(6174)] as JObject;

        // Written even when null, giving a JSON null rather than a missing key.
        contents[ResourceStrings.Lookup(6197)] = new JValue(this.HomeKitPanelId);

        return json;
    }
}
