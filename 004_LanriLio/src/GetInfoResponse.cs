using System;
using Newtonsoft.Json.Linq;

/// <summary>Represents the Get-Info response.</summary>
internal sealed class GetInfoResponse : Response2
{
    /// <summary>
    /// Must be set before serialization, because ToJson calls a method on it directly.
    /// </summary>
    private ClientInfo info;

    /// <summary>Holds the 'get info' value.</summary>
    public ClientInfo Info
    {
        get { return (info); }
        set { info = value; }
    }

    /// <summary>Holds the name of this message.</summary>
    public const String ResponseName = "getInfoResponse";

    /// <summary>This is the one and only constructor.</summary>
    /// <param name="parent">Represents the parent message.</param>
    public GetInfoResponse(GetInfoCommand parent) : base(parent)
    {
    }

    /// <summary>
    /// Nests the client info's own JSON inside the base payload object.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject jObj = base.ToJson();
        (jObj[ResourceStrings.Lookup(6174)] as JObject)[ResourceStrings.Lookup(6123)] = Info.ToJson();
        return (jObj);
    }
}
