using System;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// A request: a message that carries a request id and is answered by a Response2. ResponseType names
/// the response class (built with the request as its only argument); Handler is what SendAsync runs.
/// </summary>
public class Request2 : Message
{
    public delegate Task<Response2> RequestHandler(Request2 request);

    public RequestHandler Handler { get; set; }

    /// <summary>The response class for this request; Response2 when not overridden.</summary>
    protected virtual Type ResponseType => null;

    public string RequestId
    {
        get => (string)Data["requestId"];
        set => Data["requestId"] = value;
    }

    public Request2(string src, string dst, string type) : base(2, src, dst, type)
    {
        RequestId = Guid.NewGuid().ToString("N");
    }

    public Request2(Message message) : base(message)
    {
        Data = Data != null ? (JObject)Data.DeepClone() : new JObject();
        if (RequestId == null)
            RequestId = Guid.NewGuid().ToString("N");
    }

    public Response2 CreateResponse()
    {
        Type type = ResponseType;
        if (type == null)
            return new Response2(this);
        return (Response2)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
    }

    public Task<Response2> SendAsync()
    {
        if (Handler == null)
            return Task.FromResult(CreateResponse());
        return Handler(this);
    }

    /// <summary>The name a message class declares for itself (its CommandName, ResponseName or *EventName constant).</summary>
    internal static string DeclaredName(Type type)
    {
        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
            if (field.IsLiteral && field.FieldType == typeof(string) && field.Name.EndsWith("Name"))
                return (string)field.GetValue(null);
        return null;
    }
}
