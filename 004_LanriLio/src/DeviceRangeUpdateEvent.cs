/*
 * Builds the outgoing range-update message for a functional unit: the constructor stores the
 * values, and ToJson adds them to the contents object created by the base Outgoing serializer.
 * DesiredRange and FunctionalUnitHeading are always written, while the strings, the raw distance
 * and the location are written only when non-null. All properties except CurrentRawDistance are
 * fixed after construction.
 */
using Newtonsoft.Json.Linq;
using LanriLio.Bridge.DeviceRegistry;

/// <summary>
/// Outgoing range update for one functional unit. The constructor arguments map in order to
/// FunctionalUnitId, DeviceName, DeviceStatus, DesiredRange, CurrentRawDistance, ObserverLocation and
/// FunctionalUnitHeading.
/// </summary>
internal sealed class DeviceRangeUpdateEvent : Outgoing
{
    public const string deviceRangeUpdateEvent = "deviceRangeUpdateEvent";

    private string mFunctionalUnitId;
    /// <summary>
    /// Backs DeviceName and is filled from the homeKitPanelId constructor argument.
    /// </summary>
    private string mHomeKitPanelId;
    /// <summary>
    /// Backs DeviceStatus and is filled from the observerId constructor argument.
    /// </summary>
    private string mObserverId;
    private RegistryDevice.Range mDesiredRange;
    /// <summary>
    /// Nullable so that an unknown distance can be left out of the JSON entirely.
    /// </summary>
    private short? mCurrentRawDistance;
    private LanriLio.Bridge.Location.Location mObserverLocation;
    private double mFunctionalUnitHeading;

    public DeviceRangeUpdateEvent(  string sender
                                  , string functionalUnitId
                                  , string homeKitPanelId
                                  , string observerId
                                  , RegistryDevice.Range desiredRange
                                  , short? currentRawDistance
                                  , LanriLio.Bridge.Location.Location observerLocation
                                  , double functionalUnitHeading)
        : base( sender
              , ResourceStrings.Lookup(3690))
    {
        this.FunctionalUnitId = functionalUnitId;
        this.DeviceName = homeKitPanelId;
        this.DeviceStatus = observerId;
        this.DesiredRange = desiredRange;
        this.CurrentRawDistance = currentRawDistance;
        this.ObserverLocation = observerLocation;
        // Written to the field directly; the private setter would store the same value.
        this.mFunctionalUnitHeading = functionalUnitHeading;
    }

    public string FunctionalUnitId
    {
        get 
        {
            return this.mFunctionalUnitId;
        }
        private set
        {
            this.mFunctionalUnitId = value;
        }
    }

    public string DeviceName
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

    public string DeviceStatus
    {
        get 
        {
            return this.mObserverId;
        }
        private set
        {
            this.mObserverId = value;
        }
    }

    public RegistryDevice.Range DesiredRange
    {
        get 
        {
            return this.mDesiredRange;
        }
        private set
        {
            this.mDesiredRange = value;
        }
    }

    public short? CurrentRawDistance
    {
        get 
        {
            return this.mCurrentRawDistance;
        }
        // The only public setter, so the distance can be changed after construction; ToJson reads
        // whatever value is current when it runs.
        set
        {
            this.mCurrentRawDistance = value;
        }
    }

    public LanriLio.Bridge.Location.Location ObserverLocation
    {
        get
        {
            return this.mObserverLocation;
        }
        private set
        {
            this.mObserverLocation = value;
        }
    }

    public double FunctionalUnitHeading
    {
        get
        {
            return this.mFunctionalUnitHeading;
        }
        private set
        {
            this.mFunctionalUnitHeading = value;
        }
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();
        // Requires the base JSON to hold a JObject under the Lookup(6174) key; every field below
        // is added to that object.
        JObject contents = json[ResourceStrings.Lookup(6174)] as JObject;

        // Converted with Json.NET's default object serialization and written unconditionally.
        contents[ResourceStrings.Lookup(21059)] = JToken.FromObject(this.DesiredRange);

        if (null != this.FunctionalUnitId)
        {
            contents[ResourceStrings.Lookup(6197)]  = new JValue(this.FunctionalUnitId);
        }

        if (null != this.DeviceName)
        {
            contents[ResourceStrings.Lookup(11852)] = new JValue(this.DeviceName);
        }

        if (null != this.DeviceStatus)
        {
            contents[ResourceStrings.Lookup(21072)] = new JValue(this.DeviceStatus);
        }

        // Cast to object so the boxed short uses JValue's object constructor, since JValue has no
        // short? overload; for example 42 is written as the integer 42.
        if (null != this.CurrentRawDistance)
        {
            contents[ResourceStrings.Lookup(21061)] = new JValue((object)this.CurrentRawDistance);
        }

        if (null != this.ObserverLocation)
        {
            contents[ResourceStrings.Lookup(21082)] = this.ObserverLocation.ToJson();
        }

        // Heading has no null case, so 0 is written as 0 rather than omitted.
        contents[ResourceStrings.Lookup(21065)]     = new JValue(this.FunctionalUnitHeading);

        return json;
    }
}
