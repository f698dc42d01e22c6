/// <summary>
/// Registers five syscall handlers for random bytes, AES encryption and decryption, hashing and
/// HMAC. Encrypt and Decrypt share ParseCipherRequest, which reads positional arguments leniently
/// and then validates them in a fixed order, so the first failing check decides the error. Both
/// then build an Aes instance in CBC mode with the validated key and IV, choose no padding or PKCS7
/// from the padding option, and run the whole input through one TransformFinalBlock call. Hash and
/// Hmac follow the same read, check, create, compute and dispose pattern, mapping one of four names
/// to MD5, SHA-1, SHA-256 or SHA-512.
/// </summary>
internal class CryptoModule : TokenValidator
{
    public CryptoModule(EdgeClient client) : base(client)
    {
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46774), this.GetRandomBytes);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46757), this.Encrypt);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46804), this.Decrypt);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46791), this.Hash);
        client.Transport.RegisterSyscall(ResourceStrings.Lookup(46833), this.Hmac);
    }

    private Newtonsoft.Json.Linq.JToken GetRandomBytes(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        int count = (int)args[0];

        // Accepts 0 to 1024 inclusive; a count of 0 yields an empty byte array.
        if ((count < 0) || (count > 1024))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46845)));
        }

        byte[] buffer = new byte[count];
        System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(buffer);
        // The byte array converts implicitly into a Bytes-typed JToken, the same token type the
        // other handlers expect for binary input.
        return buffer;
    }

    private bool IsSupportedCipher(string cmd)
    {
        return ((cmd != null) && (cmd == ResourceStrings.Lookup(46622)));
    }

    /// <summary>
    /// Returns 16, the AES-128 key length in bytes, for the one accepted cipher name and -1 for
    /// anything else, so any other name would also fail the key length check.
    /// </summary>
    private int GetKeySize(string cmd)
    {
        if ((cmd != null) && (cmd == ResourceStrings.Lookup(46622)))
        {
            return 16;
        }
        return -1;
    }

    private int GetIvSize(string cmd)
    {
        if ((cmd != null) && (cmd == ResourceStrings.Lookup(46622)))
        {
            return 16;
        }
        return -1;
    }

    /// <summary>
    /// Reading and validation are split: a value of the wrong type at any position is left null
    /// rather than rejected, and the checks below then report the first problem in the order name,
    /// key, key length, IV, IV length, data, padding. For example, a valid name with a 16-byte key
    /// and an 8-byte IV fails with the IV length RangeFailure even if the data is also missing.
    /// </summary>
    private CryptoModule.CipherRequest ParseCipherRequest(Newtonsoft.Json.Linq.JToken[] args)
    {
        string cmd = null;
        if (((args.Length >= 1) && (args[0].Type == Newtonsoft.Json.Linq.JTokenType.String)))
        {
            cmd = (string)args[0];
        }

        byte[] key = null;
        if (((args.Length >= 2) && (args[1].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            key = (byte[])args[1];
        }

        byte[] iv = null;
        if (((args.Length >= 3) && (args[2].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            iv = (byte[])args[2];
        }

        byte[] cipherText = null;
        if (((args.Length >= 4) && (args[3].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            cipherText = (byte[])args[3];
        }

        string padding = null;
        if (((args.Length >= 5) && (args[4].Type == Newtonsoft.Json.Linq.JTokenType.Object)))
        {
            // Reads the padding property of an optional options object; a missing property leaves
            // padding null, which later selects PKCS7.
            padding = (string)((Newtonsoft.Json.Linq.JObject)args[4])[ResourceStrings.Lookup(46602)];
        }
        if (((cmd == null) || (!this.IsSupportedCipher(cmd))))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46642)));
        }
        if ((key == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(46628)));
        }
        if ((key.Length != this.GetKeySize(cmd)))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46664)));
        }
        if ((iv == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(47002)));
        }
        if ((iv.Length != this.GetIvSize(cmd)))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(47033)));
        }
        if ((cipherText == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(47050)));
        }
        // Only null or one of two padding names is accepted; any other string is a RangeFailure.
        if (((padding != null) && ((padding != ResourceStrings.Lookup(47087)) && (padding != ResourceStrings.Lookup(46864)))))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46874)));
        }
        // The padding name that maps to PaddingMode.None requires whole 16-byte AES blocks: 32
        // bytes pass, 30 bytes are rejected.
        if ((padding == ResourceStrings.Lookup(47087)))
        {
            if (((cipherText.Length % 16) != 0))
            {
                throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46896)));
            }
        }

        return new CipherRequest(cmd, key, iv, cipherText, padding);
    }

    private Newtonsoft.Json.Linq.JToken Encrypt(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        CipherRequest crypto = this.ParseCipherRequest(args);

        System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create();
        aes.Key = crypto.Key;
        aes.IV = crypto.Iv;
        aes.Mode = System.Security.Cryptography.CipherMode.CBC;
        // With PKCS7, encryption always adds 1 to 16 padding bytes, so 20 bytes of input give 32
        // bytes of output and 32 give 48.
        aes.Padding = ((crypto.Mode == ResourceStrings.Lookup(47087)) ? System.Security.Cryptography.PaddingMode.None : System.Security.Cryptography.PaddingMode.PKCS7);
        System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor();

        try
        {
            // TransformFinalBlock processes the entire buffer in one call and returns a new byte
            // array, which converts to a Bytes token.
            return encryptor.TransformFinalBlock(crypto.Data, 0, crypto.Data.Length);
        }
        finally
        {
            if ((encryptor != null))
            {
                encryptor.Dispose();
            }
        }
    }

    private Newtonsoft.Json.Linq.JToken Decrypt(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        CipherRequest crypto = this.ParseCipherRequest(args);

        System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create();
        aes.Key = crypto.Key;
        aes.IV = crypto.Iv;
        aes.Mode = System.Security.Cryptography.CipherMode.CBC;
        // Decryption must use the same padding choice as encryption; with PKCS7 the padding is
        // stripped, and input that is not whole blocks or has malformed padding makes
        // TransformFinalBlock throw CryptographicException rather than a LanriLioException.
        aes.Padding = ((crypto.Mode == ResourceStrings.Lookup(47087)) ? System.Security.Cryptography.PaddingMode.None : System.Security.Cryptography.PaddingMode.PKCS7);
        System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor();

        try
        {
            return decryptor.TransformFinalBlock(crypto.Data, 0, crypto.Data.Length);
        }
        finally
        {
            if ((decryptor != null))
            {
                decryptor.Dispose();
            }
        }
    }

    /// <summary>
    /// Accepts the same four names that CreateHash maps, so CreateHash cannot return null once this
    /// check has passed.
    /// </summary>
    private bool IsSupportedHash(string cmd)
    {
        if (cmd == null)
        {
            return false;
        }
        return ((cmd == ResourceStrings.Lookup(46922))
            || (cmd == ResourceStrings.Lookup(46926))
            || (cmd == ResourceStrings.Lookup(46963))
            || (cmd == ResourceStrings.Lookup(46970)));
    }

    /// <summary>
    /// Digest lengths are 16, 20, 32 and 64 bytes for the four branches in order.
    /// </summary>
    private System.Security.Cryptography.HashAlgorithm CreateHash(string cmd)
    {
        if (cmd == null)
        {
            return null;
        }
        if (cmd == ResourceStrings.Lookup(46922))
        {
            return System.Security.Cryptography.MD5.Create();
        }
        if (cmd == ResourceStrings.Lookup(46926))
        {
            return System.Security.Cryptography.SHA1.Create();
        }
        if (cmd == ResourceStrings.Lookup(46963))
        {
            return System.Security.Cryptography.SHA256.Create();
        }
        if (cmd == ResourceStrings.Lookup(46970))
        {
            return System.Security.Cryptography.SHA512.Create();
        }
        return null;
    }

    private Newtonsoft.Json.Linq.JToken Hash(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        string cmd = null;
        if (((args.Length >= 1) && (args[0].Type == Newtonsoft.Json.Linq.JTokenType.String)))
        {
            cmd = (string)args[0];
        }

        byte[] data = null;
        if (((args.Length >= 2) && (args[1].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            data = (byte[])args[1];
        }
        // The algorithm name is checked before the data, so a call with both wrong reports the
        // algorithm RangeFailure; an empty, non-null byte array is hashed normally.
        if ((cmd == null) || (!this.IsSupportedHash(cmd)))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46642)));
        }
        if ((data == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(47050)));
        }
        System.Security.Cryptography.HashAlgorithm algo = this.CreateHash(cmd);

        try
        {
            return algo.ComputeHash(data);
        }
        finally
        {
            if ((algo != null))
            {
                algo.Dispose();
            }
        }
    }

    private bool IsSupportedHmac(string cmd)
    {
        if (cmd == null)
        {
            return false;
        }
        return ((cmd == ResourceStrings.Lookup(46922))
            || (cmd == ResourceStrings.Lookup(46926))
            || (cmd == ResourceStrings.Lookup(46963))
            || (cmd == ResourceStrings.Lookup(46970)));
    }

    /// <summary>
    /// Any key length, including zero, is accepted; per the HMAC standard, keys longer than the
    /// hash block size are hashed first and shorter ones are zero-padded.
    /// </summary>
    private System.Security.Cryptography.KeyedHashAlgorithm CreateHmac(string algorithm, byte[] key)
    {
        if (algorithm == null)
        {
            return null;
        }
        if (algorithm == ResourceStrings.Lookup(46922))
        {
            return new System.Security.Cryptography.HMACMD5(key);
        }
        if (algorithm == ResourceStrings.Lookup(46926))
        {
            return new System.Security.Cryptography.HMACSHA1(key);
        }
        if (algorithm == ResourceStrings.Lookup(46963))
        {
            return new System.Security.Cryptography.HMACSHA256(key);
        }
        if (algorithm == ResourceStrings.Lookup(46970))
        {
            return new System.Security.Cryptography.HMACSHA512(key);
        }
        return null;
    }

    private Newtonsoft.Json.Linq.JToken Hmac(object obj, Newtonsoft.Json.Linq.JToken[] args)
    {
        string cmd = null;
        if (((args.Length >= 1) && (args[0].Type == Newtonsoft.Json.Linq.JTokenType.String)))
        {
            cmd = (string)args[0];
        }

        byte[] key = null;
        if (((args.Length >= 2) && (args[1].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            key = (byte[])args[1];
        }

        byte[] msg = null;
        if (((args.Length >= 3) && (args[2].Type == Newtonsoft.Json.Linq.JTokenType.Bytes)))
        {
            msg = (byte[])args[2];
        }
        // Checks run name, message, key, which differs from argument order: a call missing both
        // key and message reports the message TypeFailure.
        if (((cmd == null) || (!this.IsSupportedHmac(cmd))))
        {
            throw new LanriLioException(new RangeFailure(ResourceStrings.Lookup(46642)));
        }
        if ((msg == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(47050)));
        }
        if ((key == null))
        {
            throw new LanriLioException(new TypeFailure(ResourceStrings.Lookup(46628)));
        }
        System.Security.Cryptography.KeyedHashAlgorithm algo = this.CreateHmac(cmd, key);

        try
        {
            return algo.ComputeHash(msg);
        }
        finally
        {
            if ((algo != null))
            {
                algo.Dispose();
            }
        }
    }

    /// <summary>
    /// Immutable carrier for validated cipher input; Mode holds the padding option name, not the
    /// cipher mode, which Encrypt and Decrypt fix at CBC.
    /// </summary>
    private class CipherRequest
    {
        public readonly string Algorithm;
        public readonly byte[] Key;
        public readonly byte[] Iv;
        public readonly byte[] Data;
        public readonly string Mode;

        public CipherRequest(string algorithm, byte[] key, byte[] iv, byte[] data, string mode)
        {
            this.Algorithm = algorithm;
            this.Key = key;
            this.Iv = iv;
            this.Data = data;
            this.Mode = mode;
        }
    }

}
