/*
 * Builds an outgoing event that carries one connection flag, set once in the constructor and
 * written into the serialized JSON.
 */
using System;
using Newtonsoft.Json.Linq;

internal class EdgeConnectionStatusChangedEvent : Outgoing
{
    private bool isConnected;

    public bool IsConnected {
        get { return (isConnected); }
        private set { isConnected = value; }
    }

    /// <summary>
    /// Holds the name of this message.
    /// </summary>
    public const String EventName = "edgeConnectionStatusChangedEvent";

    /// <summary>This is the one and only constructor.</summary>
    public EdgeConnectionStatusChangedEvent(String sourceProcess, bool isConnected) : base(sourceProcess, ResourceStrings.Lookup(5899)) {
        IsConnected = isConnected;
    }

    /// <summary>
    /// Writes the flag into the nested object base.ToJson stores under key 6174; that entry must
    /// already be a JObject for the write to succeed.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        (jObj[ResourceStrings.Lookup(6174)] as JObject)[ResourceStrings.Lookup(7607)] = new JValue(IsConnected);
        return (jObj);
    }
}
