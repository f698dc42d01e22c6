/*
 * Reads keys from PEM text and runs ECDH with BouncyCastle. The shared secret is returned as a
 * big-endian value that is at least 32 bytes long.
 */
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System.Text;
using System;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security.Certificates;
using Newtonsoft.Json;
using LanriLio;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;

internal static class KeyAgreement
{
    /// <summary>
    /// Reads PEM file information and returns the requested object.
    /// </summary>
    public static object ParsePem(string pem)
    {
        // Returns the first object PemReader reads, typed as object. Callers cast it to the
        // BouncyCastle key type they expect.
        using (var ps = new MemoryStream(Encoding.UTF8.GetBytes(pem)))
        using (var prs = new StreamReader(ps))
            return new PemReader(prs).ReadObject();
    }

    /// <summary>
    /// Does ECDH exchange. Cannot be used for ECDSA.
    /// </summary>
    /// <remarks>
    /// Will generate 32 byte secret with appropiate padding.
    /// </remarks>
    public readonly static int SharedSecretSize = 32;
    public static byte[] ComputeSharedSecret(ECPrivateKeyParameters key, ECPublicKeyParameters clientKey)
    {
        var agreement = AgreementUtilities.GetBasicAgreement("ECDH");
        agreement.Init(key);
        // ToByteArrayUnsigned drops leading zero bytes, so the secret can be shorter than 32
        // bytes.
        byte[] sharedSecret = agreement.CalculateAgreement(clientKey).ToByteArrayUnsigned();
        
        byte[] paddedSecret;
        // Left-pads with zeros to keep the value's position. For example, a 31-byte result is
        // copied to offset 1 with byte 0 left zero, and the unpadded copy is cleared. Results of
        // 32 bytes or longer are returned unchanged.
        if(sharedSecret.Length < SharedSecretSize)
        {
            paddedSecret = new byte[SharedSecretSize];
            sharedSecret.CopyTo(paddedSecret, SharedSecretSize - sharedSecret.Length);
            Array.Clear(sharedSecret, 0, sharedSecret.Length);
        } 
        else 
            paddedSecret = sharedSecret;
        
        return paddedSecret;
    }
}
