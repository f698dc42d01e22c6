/*
 * Builds the "createNewSessionRequest" message. The constructor keeps the server MAC address, the
 * sequence, the pair id and the session cookie. ToJson writes them into the base message's "data"
 * object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Specifies a request for a new session.
/// </summary>
internal sealed class CreateNewSessionRequest : SessionMessage
{
    public const string TypeName = "createNewSessionRequest";
    private string serverMacAddress;
    private string signerMacAddress;
    private string pairId;
    private ulong sequence;
    private string token;

    public CreateNewSessionRequest(string serverMacAddress, ulong sequence, string signerMacAddress, uint sessionCookie, string pairId) : 
    base(TypeName)
    {
        this.serverMacAddress = serverMacAddress;
        this.sequence = sequence;
        // The signerMacAddress argument is stored in token and serialized under "token".
        this.token = signerMacAddress;
        this.SessionCookie = sessionCookie;
        this.pairId = pairId;
    }

    protected override JObject ToJson()
    {
        JObject obj = base.ToJson();
        var dataObj = obj["data"] as JObject;

        // serverMacAddress goes out under the "edgeMacAddress" key.
        dataObj["edgeMacAddress"] = new JValue(serverMacAddress);
        dataObj["sequence"] = new JValue(sequence);
        dataObj["token"] = new JValue(token);
        dataObj["pairID"] = new JValue(pairId);

        return obj;
    }
}
