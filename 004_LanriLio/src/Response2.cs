using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading.Tasks;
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

    /// <summary>When set, the queue that carries this response hands it to Handler instead of its own callback.</summary>
    public Func<Response2, Task> Handler { get; set; }

    public Task Handle() => Handler(this);

    public Response2(string src, string dst, string type) : base(2, src, dst, type) { }

    public Response2(Request2 request) : base(request.Format, request.Dst, request.Src, null)
    {
        Type = WireType(GetType()) ?? request.Type;
        Status = request.RequestId;
    }

    static readonly ConcurrentDictionary<Type, string> wireTypes = new ConcurrentDictionary<Type, string>();

    /// <summary>
    /// The type a response class travels under: the one its (source, destination) constructor
    /// gives, or else its declared name.
    /// </summary>
    static string WireType(Type type) => wireTypes.GetOrAdd(type, t =>
    {
        ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(string) }, null);
        if (ctor != null && !t.IsAbstract)
            return ((Message)ctor.Invoke(new object[] { null, null })).Type;
        return Request2.DeclaredName(t);
    });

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
