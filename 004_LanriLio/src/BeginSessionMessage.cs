/*
 * Builds an outgoing "beginSession" message. The constructor stores the session cookie, the e2e
 * flag, the setup code and the bandwidth. ToJson adds these to the "data" object produced by the
 * base class, using the short keys "e2e", "pre" and "bdw".
 */
using Newtonsoft.Json.Linq;
using LanriLio;

internal sealed class BeginSessionMessage : Message
{
    public const string TypeName = "beginSession";

    private bool _e2e;
    private string _preview;
    private int _bandwidth;

    public BeginSessionMessage(string id, string replyTo, uint sessionCookie, bool e2e, string setupCode, int bandwidth) :
    base(1, id, replyTo, TypeName, null)
    {
        this.SessionCookie = sessionCookie;
        this.E2e = e2e;
        // The setupCode argument is kept as preview and sent under "pre".
        this.preview = setupCode;
        this.bandwidth = bandwidth;
    }

    public bool E2e
    {
        get => _e2e;
        private set => _e2e = value;
    }
    
    public string preview
    {
        get => _preview;
        private set => _preview = value;
    }

    public int bandwidth {
        get => _bandwidth;
        private set => _bandwidth = value;
    }

    /// <summary>
    /// Assumes base.ToJson returns an object whose "data" entry is a JObject that can be written
    /// into.
    /// </summary>
    protected override JObject ToJson()
    {
        JObject obj = base.ToJson();
        var dataObj = obj["data"] as JObject;
            
        dataObj["e2e"] = new JValue(_e2e);
        dataObj["pre"] = new JValue(_preview);
        dataObj["bdw"] = new JValue((long)_bandwidth);

        return obj;
    }
}
