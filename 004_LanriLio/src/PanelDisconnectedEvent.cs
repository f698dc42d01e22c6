/*
 * Builds the outgoing message reporting that a panel disconnected. It records the panel id,
 * whether the panel is still reachable, and an optional JSON reason, and ToJson adds them to the
 * contents object made by the base Outgoing serializer.
 */
using Newtonsoft.Json.Linq;

internal sealed class PanelDisconnectedEvent : Outgoing
{
    public const string hwPanelDisconnectedEvent = "hwPanelDisconnectedEvent";

    private string mHomeKitPanelId;
    private bool   mIsHomeKitPanelReachable;
    private JObject mUnreachableReason;

    /// <summary>
    /// The reason comes before the reachability flag here, unlike the property order, so positional
    /// callers must follow this signature.
    /// </summary>
    public PanelDisconnectedEvent(  string sender
                                  , string homeKitPanelId
                                  , JObject unreachableReason
                                  , bool isHomeKitPanelReachable)
        : base( sender
              , ResourceStrings.Lookup(3601))
    {
        this.HomeKitPanelId = homeKitPanelId;
        this.UnreachableReason = unreachableReason;
        this.IsHomeKitPanelReachable = isHomeKitPanelReachable;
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

    public bool IsHomeKitPanelReachable
    {
        get
        {
            return this.mIsHomeKitPanelReachable;
        }
        private set
        {
            this.mIsHomeKitPanelReachable = value;
        }
    }

    public JObject UnreachableReason
    {
        get
        {
            return this.mUnreachableReason;
        }
        private set
        {
            this.mUnreachableReason = value;
        }
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();

        JObject contents = json[ResourceStrings.Lookup(6174)] as JObject;

        // Id and flag are always written; a null id becomes a JSON null rather than a missing key.
        contents[ResourceStrings.Lookup(6197)]  = new JValue(this.HomeKitPanelId);
        contents[ResourceStrings.Lookup(21044)] = new JValue(this.IsHomeKitPanelReachable);

        // The reason is omitted entirely when none was given.
        if (null != this.UnreachableReason)
        {
            contents[ResourceStrings.Lookup(6857)] = this.UnreachableReason;
        }

        return json;
    }
}
