using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

/// <summary>
/// AES-GCM helpers with fixed 128-bit keys, 128-bit tags and 96-bit nonces.
/// </summary>
internal static class CryptoUtil
{
    /// <summary>
    /// Specifies the key size for AES.
    /// </summary>
    /// <remarks>
    /// Fixed at 16 bytes.
    /// </remarks>
    public static readonly int KeySize = 16;
    
    /// <summary>
    /// Specifies the size of the authentication tag
    /// size for AES-GCM.
    /// </summary>
    /// <remarks>
    /// Fixed at 16 bytes.
    /// </remarks>
    public static readonly int TagSize = 16;
    
    /// <summary>
    /// Specifies the size of the iv (nonce) for AES-GCM.
    /// </summary>
    /// <remarks>
    /// Fixed at 12 bytes.
    /// </remarks>
    public static readonly int NonceSize = 12;

    /// <summary>
    /// One cipher instance is shared by every Encrypt call, so it may only be used inside
    /// cipherLock.
    /// </summary>
    private static GcmBlockCipher cipher;
    private static object cipherLock;
    private static object decipherLock;

    static CryptoUtil() {
        cipher = new GcmBlockCipher(new AesEngine());
        cipherLock = new object();
        decipherLock = new object();
    }

    /// <summary>
    /// Returns a random number with the two highest bytes cleared.
    /// </summary>
    public static ulong NextUInt64(this RandomNumberGenerator rng)
    {
        byte[] sequenceBytes = new byte[8];
        rng.GetBytes(sequenceBytes);
        // Keep the value within 48 bits.
        sequenceBytes[6] = 0x00;
        sequenceBytes[7] = 0x00;
        // On little-endian hardware, bytes 6 and 7 are the top two, so the result is at most 2^48
        // - 1 = 281474976710655.
        return BitConverter.ToUInt64(sequenceBytes, 0);
    }

    /// <summary>
    /// Encrypts an object using AES-GCM and the specified key, iv, and optional authentication data.
    /// Returns as base64.
    /// </summary>
    public static string Encrypt(string str, byte[] key, byte[] iv, byte[] aad = null)
    {
        // Null or empty text is rejected before UTF-8 encoding. The result is the ciphertext
        // followed by the tag, base64-encoded.
        if (string.IsNullOrEmpty(str)) throw new ArgumentException("Object was not specified", "payload");
        return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(str), key, iv, aad));
    }

    /// <summary>
    /// Encrypts an object using AES-GCM and the specified key, iv, and optional authentication data.
    /// </summary>
    public static byte[] Encrypt(byte[] payload, byte[] key, byte[] iv, byte[] aad = null)
    {
        // Thread protect.
        lock (cipherLock)
        {   
            // Check length of key.
            if (key == null || key.Length != KeySize) 
                throw new ArgumentException(string.Format("Key should be {0} bytes.", KeySize * 8), "key");

            // GCM takes a 12-byte nonce here, and a nonce must never repeat under the same key.
            if (iv == null || iv.Length != NonceSize) 
                throw new ArgumentException(string.Format("Iv should be {0} bytes.", NonceSize * 8), "iv");

            if (payload == null || payload.Length == 0)
                throw new ArgumentException("Object was not specified", "payload");
                
            // Decrypt must be given the same associated data, or tag verification fails.
            aad = aad ?? new byte[0];

            // Encrypt below.
            var ciph = new AeadParameters(new KeyParameter(key), TagSize * 8, iv, aad);
            // Re-initializing clears any state the shared cipher kept from the previous call.
            cipher.Init(true, ciph);

            // Message reeady to be encrypted.
            var buffer = new byte[cipher.GetOutputSize(payload.Length)];

            // Take back bytes, byte streaming not needed.
            int len = cipher.ProcessBytes(payload, 0, payload.Length, buffer, 0);

            // Do encryption.
            cipher.DoFinal(buffer, len);

            // String the message used.
            using (var byteStream = new MemoryStream())
            {
                using (var messageStream = new BinaryWriter(byteStream))
                {
                    messageStream.Write(buffer);
                }
                // The returned bytes are ciphertext then the 16-byte tag, so 20 bytes of input
                // give 36 bytes of output.
                return byteStream.ToArray();
            }
        }
    }

    /// <summary>
    /// Decrypts a base64 message and verifies its signature.
    /// Uses the specified key, iv, and optional authentication data.
    /// </summary>
    public static string Decrypt(string payload, byte[] key, byte[] iv, byte[] aad = null)
    {
        // Malformed base64 throws FormatException before any decryption is attempted.
        if (string.IsNullOrEmpty(payload)) throw new ArgumentException("Object was not specified", "payload");
        var buffer = Decrypt(Convert.FromBase64String(payload), key, iv, aad);
        return buffer != null ? Encoding.UTF8.GetString(buffer) : null; 
    }


    /// <summary>
    /// Decrypts a message and verifies its signature.
    /// Uses the specified key, iv, and optional authentication data.
    /// </summary>
    public static byte[] Decrypt(byte[] payload, byte[] key, byte[] iv, byte[] aad = null)
    {
        // Unlike Encrypt, a fresh cipher is built per call, and the lock still serializes
        // decryptions.
        lock(decipherLock) {  
            // Check length of key.
            if (key == null || key.Length != KeySize)
                throw new ArgumentException(string.Format("Key should be {0} bytes.", KeySize * 8), "key");

            // The payload must include the trailing 16-byte tag; shorter input fails in DoFinal.
            if (payload == null || payload.Length == 0)
                throw new ArgumentException("Object was not specified", "payload");

            // String the message used.
            using (var byteStream = new MemoryStream(payload))
            {
                // Prepare read man.
                using (var messageStream = new BinaryReader(byteStream))
                {
                    // Decrypt below.
                    GcmBlockCipher cipher = new GcmBlockCipher(new AesEngine());
                    var cipherParams = new AeadParameters(new KeyParameter(key), TagSize * 8, iv, aad);
                    cipher.Init(false, cipherParams);

                    // Message reeady to be decrypted.
                    var enciphered = messageStream.ReadBytes(payload.Length);
                    // GetOutputSize subtracts the tag, so a 36-byte input gives a 20-byte
                    // plaintext buffer.
                    var buffer = new byte[cipher.GetOutputSize(enciphered.Length)];

                    // Take back bytes, byte streaming not needed.
                    int len = cipher.ProcessBytes(enciphered, 0, enciphered.Length, buffer, 0);
                    
                    // Will throw InvalidCipherTextException if message fails. 
                    cipher.DoFinal(buffer, len);

                    // Plaintext is returned only after the tag verified; otherwise DoFinal has
                    // already thrown.
                    return buffer;
                }
            }
        }
    }
}
