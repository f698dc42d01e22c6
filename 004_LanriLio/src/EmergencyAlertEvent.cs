/*
 * Builds the outgoing emergency-alert message: the constructor stores the alert's type, subtype,
 * text and location, and ToJson adds each non-null one to the contents object the base Outgoing
 * serializer creates. It uses the same contents keys as DeviceRangeUpdateEvent for its three
 * strings and its location.
 */
using Newtonsoft.Json.Linq;

internal sealed class EmergencyAlertEvent : Outgoing
{
    public const string emergencyAlertEvent = "emergencyAlertEvent";

    /// <summary>
    /// Holds the type constructor argument, exposed through IsFrozen.
    /// </summary>
    private string mTypeName;
    private string mSubTypeName;
    private string mMessage;
    private LanriLio.Bridge.Location.Location mLocation;

    public EmergencyAlertEvent( string sender
                              , string type
                              , string subtype
                              , string message
                              , LanriLio.Bridge.Location.Location location)
        : base( sender
              , ResourceStrings.Lookup(21052))
    {
        this.IsFrozen = type;
        this.AlertType = subtype;
        this.AlertMessage = message;
        this.Location = location;
    }

    public string IsFrozen
    {
        get 
        {
            return this.mTypeName;
        }
        private set
        {
            this.mTypeName = value;
        }
    }

    public string AlertType
    {
        get 
        {
            return this.mSubTypeName;
        }
        private set
        {
            this.mSubTypeName = value;
        }
    }

    public string AlertMessage
    {
        get 
        {
            return this.mMessage;
        }
        private set
        {
            this.mMessage = value;
        }
    }

    public LanriLio.Bridge.Location.Location Location
    {
        get
        {
            return this.mLocation;
        }
        private set
        {
            this.mLocation = value;
        }
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();

        // Must be a JObject supplied by base.ToJson, as every field below is added to it.
        JObject contents = json[ResourceStrings.Lookup(6174)] as JObject;

        // Null values are skipped, so a missing type leaves its key out rather than writing a JSON
        // null.
        if (null != this.IsFrozen)
        {
            contents[ResourceStrings.Lookup(6197)]  = new JValue(this.IsFrozen);
        }

        if (null != this.AlertType)
        {
            contents[ResourceStrings.Lookup(11852)] = new JValue(this.AlertType);
        }

        if (null != this.AlertMessage)
        {
            contents[ResourceStrings.Lookup(21072)] = new JValue(this.AlertMessage);
        }

        if (null != this.Location)
        {
            // The location contributes its own JSON object as a nested value.
            contents[ResourceStrings.Lookup(21082)] = this.Location.ToJson();
        }

        return json;
    }
}
