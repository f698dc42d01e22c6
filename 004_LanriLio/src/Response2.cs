using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// The answer to a Request2: addressed back to the request's source, carrying its request id
/// (Status) and, when the request failed, an Error.
/// </summary>
public class Response2 : Message
{
    internal LanriLioError Error { get; set; }

    /// <summary>The id of the request this answers.</summary>
    public string Status
    {
        get => (string)Data["responseId"];
        set => Data["responseId"] = value;
    }

    public Response2(string src, string dst, string type) : base(2, src, dst, type) { }

    public Response2(Request2 request) : base(request.Format, request.Dst, request.Src, null)
    {
        Type = Request2.DeclaredName(GetType()) ?? request.Type;
        Status = request.RequestId;
    }

    public Response2(Message message) : base(message)
    {
        Data = Data != null ? (JObject)Data.DeepClone() : new JObject();
    }

    protected override JObject ToJson()
    {
        JObject json = base.ToJson();
        if (Error != null)
            ((JObject)json[FIELD_DATA])["error"] = JObject.FromObject(Error);
        return json;
    }
}
