/*
 * Builds the outgoing message reporting that a panel is unreachable, carrying the panel id and a
 * flag on whether to keep searching; ToJson writes both, unconditionally, into the contents object
 * made by the base Outgoing serializer.
 */
using Newtonsoft.Json.Linq;

internal sealed class PanelUnreachableEvent : Outgoing
{
    public const string hwPanelUnreachableEvent = "hwPanelUnreachableEvent";

    private string mHomeKitPanelId;
    /// <summary>
    /// Set once in the constructor and written as a JSON boolean.
    /// </summary>
    private bool   mContinueSearching;

    public PanelUnreachableEvent(  string sender
                                 , string homeKitPanelId
                                 , bool   continueSearching)
        : base( sender
              , ResourceStrings.Lookup(3616))
    {
        this.HomeKitPanelId = homeKitPanelId;
        this.ContinueSearching = continueSearching;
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

    public bool ContinueSearching
    {
        get
        {
            return this.mContinueSearching;
        }
        private set
        {
            this.mContinueSearching = value;
        }
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();

        JObject contents = json[ResourceStrings.Lookup(6174)] as JObject;

        contents[ResourceStrings.Lookup(6197)]  = new JValue(this.HomeKitPanelId);
        // The flag uses the same Lookup(21044) key that PanelDisconnectedEvent uses for its
        // reachability flag.
        contents[ResourceStrings.Lookup(21044)] = new JValue(this.ContinueSearching);

        return json;
    }
}
