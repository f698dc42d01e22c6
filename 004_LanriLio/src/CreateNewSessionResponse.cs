/*
 * Turns a received message into a typed response. It reads both MAC addresses, the sequence, the
 * signature, the public key and the encryption parameters from the message's data, and copies the
 * session cookie.
 */
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Represents a response to a new session request.
/// </summary>
internal sealed class CreateNewSessionResponse : SessionMessage
{
    public const string TypeName = "createNewSessionResponse";

    private string Clientmac;
    private string Servermac;
    private string _Signature;
    private JObject _Info;

    public CreateNewSessionResponse(Message m) : 
    base(m)
    {
        // "edgeMacAddress" lands in Clientmac, which is exposed as EdgeMacAddress.
        // "signerMacAddress" lands in Servermac, which is exposed as SignerMacAddress.
        this.Clientmac = (string)m.Data["edgeMacAddress"];
        // Sequence and Key are members of the base class, so only their values are set here.
        this.Sequence = (ulong)m.Data["sequence"];
        this.Servermac = (string)m.Data["signerMacAddress"];
        this._Signature = (string)m.Data[ResourceStrings.Get(8183)];
        this.Key = (string)m.Data["publicKey"];
        // The encryption parameters are kept as a raw JObject and exposed through Info.
        this._Info = (JObject)m.Data["encryptionParameters"];
        this.SessionCookie = m.SessionCookie;
    }

    public string EdgeMacAddress {
        get => Clientmac;
        private set => Clientmac = value;
    }

    public string SignerMacAddress {
        get => Servermac;
        private set => Servermac = value;
    }

    public string Signature {
        get => _Signature;
        private set => _Signature = value;
    }

    public JObject Info {
        get => _Info;
        private set => _Info = value;
    }
}
