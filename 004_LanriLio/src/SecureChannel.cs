/*
 * Runs one end of an authenticated, encrypted message channel. CreateHandshake picks a random
 * starting send sequence and a hex nonce and returns them with the device certificate.
 * HandshakeAsync then takes the peer's reply and does one of two things: it marks the channel
 * muted with no keys, or it checks the peer chain against the configured roots and derives a
 * session key and two direction IVs through ECDH and HKDF-SHA256. EncryptAsync and DecryptAsync
 * number messages in strict order, and ResetAsync wipes the key material. Separate locks serialize
 * sending and receiving, while handshake and reset hold both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Newtonsoft.Json.Linq;
using LanriLio;

/// <summary>
/// Read-only bundle of one side's handshake values; only the constructor sets them.
/// </summary>
internal class SessionInfo
{
	public SessionInfo(string nonce, ulong sequenceStart, string crt, string crtChain = null, string key = null, JObject data = null)
	{
		Nonce = nonce;
		SequenceStart = sequenceStart;
		Crt = crt;
		CrtChain = crtChain;
		Key = key;
		Data = data;
	}

	public string Nonce { get; private set; }
	public ulong SequenceStart { get; private set; }
	public string Crt { get; private set; }
	public string CrtChain { get; private set; }
	public string Key { get; private set; }
	public JObject Data { get; private set; }
}

/// <summary>
/// Thrown when an inbound message arrives out of sequence.
/// </summary>
internal class ProtocolException : System.Exception
{
    public ProtocolException(string message) : base(message)
    {
    }
}

internal class SecureChannel
{ 
    /// <summary>
    /// Sequence number the next inbound message must carry; it advances only after a message is
    /// accepted.
    /// </summary>
    private ulong sequenceIn;
    /// <summary>
    /// Sequence given to the next outbound message; it starts from a random value drawn in
    /// CreateHandshake.
    /// </summary>
    private ulong sequenceOut;
    private string routingKeyIn;
    private byte[] sessionKey;
    private byte[] IVSend;
    private byte[] IVRecv;
    private string nonce;

    private readonly List<byte[]> rootCAs;
    private readonly string deviceCrt;
    private readonly AsymmetricCipherKeyPair deviceKey;

    /// <summary>
    /// When set, message data passes through unencrypted in both directions.
    /// </summary>
    private bool mute;

    public bool IsReady { get { return ReadyEvent.IsSet; } }

    public AsyncManualResetEvent ReadyEvent = new AsyncManualResetEvent(false);

    private readonly AsyncLock sendLock = new AsyncLock();
    private readonly AsyncLock recvLock = new AsyncLock();


    /// <summary>
    /// Loads the root CAs and the device key pair from the config and refuses to build the channel
    /// unless the device certificate chains to those roots.
    /// </summary>
    public SecureChannel(Config config)
    {
        rootCAs = CertificateUtil.SplitPemCertificates(config.CrtChain);
        deviceKey = (AsymmetricCipherKeyPair)KeyAgreement.ParsePem(config.Key);
        deviceCrt = config.Crt;
        // check the device cert
        if (CertificateUtil.BuildCertPath(CertificateUtil.DecodePemBlock(deviceCrt, ResourceStrings.Lookup(15390)), rootCAs) == null)
        {
            throw new System.Exception(ResourceStrings.Lookup(10566));
        }
    }

    /// <summary>
    /// Must run before the synchronous handshake, because the nonce it stores becomes the first
    /// half of the HKDF info.
    /// </summary>
    public SessionInfo CreateHandshake()
    {
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            sequenceOut = CryptoUtil.NextUInt64(rng);
            byte[] nonceByte = new byte[16];
            rng.GetBytes(nonceByte);
            // The 16 random bytes become hex text once a looked-up separator is removed, since
            // deriveSessionKey parses the info two characters per byte.
            nonce = BitConverter.ToString(nonceByte).Replace(ResourceStrings.Lookup(10623), "");

            return new SessionInfo(nonce, sequenceOut, deviceCrt, null, null, null);
        }
    }

    public async Task<JObject> HandshakeAsync(SessionInfo hello)
    {
        // A hello with no certificate material takes the muted path: no key exchange happens, and
        // traffic is sent in the clear.
        if (string.IsNullOrEmpty(hello.Crt) && string.IsNullOrEmpty(hello.CrtChain))
        {
            // async
            sequenceIn = hello.SequenceStart;
            routingKeyIn = hello.Key;

            JObject cert = new JObject();
            mute = true;
            cert[ResourceStrings.Lookup(10621)] = true;
            cert[ResourceStrings.Lookup(13254)] = false;

            ReadyEvent.Set();
            return cert;
        }

        using (await sendLock.LockAsync())
        using (await recvLock.LockAsync())
        {
            // sync
            sequenceIn = hello.SequenceStart;

            string serverCrt = hello.Crt;
            List<byte[]> cert = CertificateUtil.SplitPemCertificates(hello.CrtChain);
            routingKeyIn = hello.Key;

            // The peer chain's last certificate must match the last configured root byte for byte,
            // compared in constant time.
            if (!CertificateUtil.ConstantTimeEquals(cert[cert.Count - 1], rootCAs[rootCAs.Count - 1]))
            {
                throw new System.Exception(ResourceStrings.Lookup(10604));
            }

            if (CertificateUtil.CountSelfSigned(cert) > 1)
            {
                throw new System.Exception(ResourceStrings.Lookup(10893));
            }

            // The first element of the built path is taken as the server certificate; its CN is
            // read and then discarded.
            var result = CertificateUtil.BuildCertPath(CertificateUtil.DecodePemBlock(serverCrt, ResourceStrings.Lookup(15390)), cert);
            if (result == null) { throw new System.Exception(ResourceStrings.Lookup(10566)); }
            var serverCert = result.First();
            _ = (string)serverCert.SubjectDN.GetValueList(X509Name.CN)[0];
            // The cast throws if the server key is not an EC key.
            ECPublicKeyParameters pubKey = (ECPublicKeyParameters)serverCert.GetPublicKey();

            // generate ECDH Secret
            byte[] ecdhSecret = KeyAgreement.ComputeSharedSecret((ECPrivateKeyParameters)deviceKey.Private, pubKey);

            // Generate key (IV1|IV2|KEY)
            byte[] keyIV1IV2 = deriveSessionKey(ecdhSecret, routingKeyIn, nonce + hello.Nonce);
            sessionKey = new byte[CryptoUtil.KeySize];
            IVRecv = new byte[CryptoUtil.NonceSize / 2];
            IVSend = new byte[CryptoUtil.NonceSize / 2];
            Array.Copy(keyIV1IV2, sessionKey, CryptoUtil.KeySize);
            Array.Copy(keyIV1IV2, CryptoUtil.KeySize, IVRecv, 0, CryptoUtil.NonceSize / 2);
            Array.Copy(keyIV1IV2, CryptoUtil.KeySize, IVSend, 0, CryptoUtil.NonceSize / 2);
            IVSend[0] ^= 0x80;

            // Ready is set here because the decryption just below goes through addAADByteIndex and
            // sessionKey, which are now in place.
            ReadyEvent.Set();

            // The hello payload is decrypted with the receive IV at the sequence carried inside
            // the hello data. The decrypted diagnostics decide whether the channel is muted.
            byte[] AADData = addAADByteIndex(false, (ulong)hello.Data[ResourceStrings.Lookup(10965)]);

            string diagData = CryptoUtil.Decrypt((string)hello.Data[ResourceStrings.Lookup(10969)], sessionKey, AADData, null);
            JObject diag = JObject.Parse(diagData);
            mute = (bool)diag[ResourceStrings.Lookup(10621)];
            return diag;
        }
    }

    
    public async Task<SequencedMessage> EncryptAsync(Message messageIn)
    {
        using(await sendLock.LockAsync())
        {
            // sanity check
            if(!(this.IsReady))
            {
                throw new System.ArgumentException(ResourceStrings.Lookup(10973));
            }

            // Seq number
            ulong messageSeq = sequenceOut;
            // Post-increment: with sequenceOut at 5, this message gets 5 and the next gets 6.
            sequenceOut = sequenceOut + 1;

            // Produce message
            SequencedMessage messageOut = new SequencedMessage(messageIn, routingKeyIn, messageSeq);

            // Setting message
            if(mute)
            {
                messageOut.Data = messageIn.Data;
            }
            else
            {
                // The send IV plus this message's sequence form the per-message value passed to
                // Encrypt, so it must match the peer's receive side.
                byte[] AADData = addAADByteIndex(true, messageSeq);
                messageOut.DataEnc = CryptoUtil.Encrypt(messageOut.PlainText, sessionKey, AADData, null);
            }

            return messageOut;
        }
    }

    public async Task<Message> DecryptAsync(Message messageIn)
    {
        using(await recvLock.LockAsync())
        {
            // sanity check
            if(!(this.IsReady))
            {
                throw new System.ArgumentException(ResourceStrings.Lookup(10762));
            }

            // Seq check
            if(messageIn.Sequence != sequenceIn)
            {
                throw new ProtocolException(string.Format(ResourceStrings.Lookup(10867), messageIn.Sequence, sequenceIn));
            }

            // Routing key check
            if (messageIn.Key != routingKeyIn)
            {
                throw new ArgumentException(ResourceStrings.Lookup(11152) + messageIn.Key + ResourceStrings.Lookup(11186) + routingKeyIn);
            }

            JObject message;

            if(mute)
            {
                message = messageIn.Data;
            }
            else
            {
                byte[] AADData = addAADByteIndex(false, (ulong)messageIn.Sequence);
                string messageJson = CryptoUtil.Decrypt(messageIn.DataEnc, sessionKey, AADData, null);
                message = JObject.Parse(messageJson);
            }
            Message messageOut = new Message(messageIn.Format, messageIn.Src, messageIn.Dst, (string)message[ResourceStrings.Lookup(6866)], message, (JArray)null);

            // The counter moves only after parsing succeeds, so a message that fails leaves
            // sequenceIn unchanged.
            sequenceIn++;

            return messageOut;
        }
        
    }

    /// <summary>
    /// Takes the locks in the same send-then-receive order as HandshakeAsync. Clearing Ready makes
    /// later Encrypt and Decrypt calls throw until a new handshake. The mute flag and nonce are
    /// left as they are.
    /// </summary>
    public async Task ResetAsync()
    {
        using (await sendLock.LockAsync())
        using (await recvLock.LockAsync())
        {
            // reset flags and sequences
            ReadyEvent.Reset();

            sequenceIn = 0;
            sequenceOut = 0;
            
            routingKeyIn = null;

            // Erase key material
            if (sessionKey != null) { Array.Clear(sessionKey, 0, sessionKey.Length); }
            sessionKey = null;
            if (IVSend != null) { Array.Clear(IVSend, 0, IVSend.Length); }
            IVSend = null;
            if (IVRecv != null) { Array.Clear(IVRecv, 0, IVRecv.Length); }
            IVRecv = null;
        }
    }

    /// <summary>
    /// Builds a NonceSize buffer. The first six bytes come from the chosen direction's IV, and the
    /// last six are the low six bytes of the big-endian sequence; for 0x0102030405060708 those are
    /// 03 04 05 06 07 08.
    /// </summary>
    private byte[] addAADByteIndex(bool send, ulong sequence)
    {
        byte[] initializationVector = send? IVSend : IVRecv;
        byte[] temp = new byte[CryptoUtil.NonceSize];
        int pos = 0;
        byte[] res = temp;
        int posres = 0;
        int lenres = 6;
        
        Array.Copy(initializationVector, pos, res, posres, lenres);
        byte[] seqByte = BitConverter.GetBytes(sequence);
        // Reverse the sequence bytes for big endian sequence encoding
        if (BitConverter.IsLittleEndian) { Array.Reverse(seqByte); }

        // Skipping two bytes of the 8-byte big-endian value keeps the low 48 bits, so higher
        // sequence bits do not affect the result.
        Array.Copy(seqByte, 2, temp, temp.Length - 6, 6);

        return temp;
    }

    /// <summary>
    /// HKDF-SHA256 with the ECDH secret as input key, the UTF-8 routing key as salt, and the
    /// hex-decoded nonces as info. It returns the digest size, 32 bytes.
    /// </summary>
    private byte[] deriveSessionKey(byte[] secret, string salt, string info)
    {
        var digester = new Sha256Digest();
        var hashLen = digester.GetDigestSize();
        var info2 = Encoding.UTF8.GetBytes(salt);
        byte[] info3 = new byte[info.Length / 2];

        // Each pair of hex characters becomes one byte. A trailing odd character is ignored, and a
        // non-hex pair makes Convert.ToByte throw.
        for (int i = 0; i < info.Length / 2; i++)
        {
            info3[i] = Convert.ToByte(info.Substring(i * 2, 2), 16);
        }

        byte[] b = new byte[hashLen];

        var param = new HkdfParameters(secret, info2, info3);
        var hkdf = new HkdfGenerator(digester);
        hkdf.Init(param);

        hkdf.GenerateBytes(b, 0, hashLen);
        return b;
    }
}
