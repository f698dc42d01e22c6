/*
 * Derives key bytes with HMAC in the HKDF extract-then-expand scheme. HkdfParameters holds private
 * copies of the input key material, the optional salt and the info. HkdfGenerator.Init keys the
 * HMAC either with the input key material directly (skip extract) or with a pseudorandom key
 * extracted from the salt and the input key material, then resets the output position.
 * GenerateBytes then hands out bytes from successive blocks, each computed as HMAC(previous block,
 * info, counter byte). Later calls continue the same stream, so Init must run before the first
 * GenerateBytes.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;

/// <summary>
/// HMAC-based extract-and-expand key derivation.
/// </summary>
internal class HkdfGenerator : IDerivationFunction
{
    private HMac hmac;
    private int hashLength;
    private byte[] info;
    private byte[] block;
    private int generated;

    public HkdfGenerator(IDigest digest)
    {
        hmac = new HMac(digest);
        this.hashLength = digest.GetDigestSize();
    }

    public virtual void Init(IDerivationParameters parameters)
    {
        var hkdfParameters = parameters as HkdfParameters;
        if (hkdfParameters == null)
            throw new ArgumentException(ResourceStrings.Get(10673), ResourceStrings.Get(10689));

        if (hkdfParameters.SkipExtract)
            hmac.Init(new KeyParameter(hkdfParameters.GetIkm()));
        else
            hmac.Init(Extract(hkdfParameters.GetSalt(), hkdfParameters.GetIkm()));

        this.info = hkdfParameters.GetInfo();
        this.generated = 0;
        this.block = new byte[hashLength];
    }

    private KeyParameter Extract(byte[] salt, byte[] ikm)
    {
        hmac.Init(new KeyParameter(ikm));

        // With no salt the key is hashLength zero bytes. HkdfParameters turns an empty salt into
        // null, so an empty salt takes this path too.
        if (salt == null)
            hmac.Init(new KeyParameter(new byte[hashLength]));
        else
            hmac.Init(new KeyParameter(salt));

        hmac.BlockUpdate(ikm, 0, ikm.Length);

        byte[] prk = new byte[hashLength];
        hmac.DoFinal(prk, 0);
        return new KeyParameter(prk);
    }

    private void ExpandNext()
    {
        // Counter of the next block, starting at 1. For example, with hashLength 32 and 64 bytes
        // already generated, the counter is 3.
        int counter = generated / hashLength + 1;
        // The counter is written as a single byte, so 256 cannot be represented.
        if (counter >= 256)
            throw new DataLengthException(ResourceStrings.Get(10700));

        // The first block has no previous output.
        if (generated != 0)
            hmac.BlockUpdate(block, 0, hashLength);

        // The HMAC is finalized after each block, so it can be reused for the next one, still
        // keyed from Init.
        hmac.BlockUpdate(info, 0, info.Length);
        hmac.Update((byte)counter);
        hmac.DoFinal(block, 0);
    }

    public virtual IDigest Digest {
        get => hmac.GetUnderlyingDigest();
    }

    public virtual int GenerateBytes(byte[] output, int outOff, int len)
    {
        // Caps the total output at 255 blocks, which is 8160 bytes for a 32-byte digest.
        if (generated + len > 255 * hashLength)
            throw new DataLengthException(ResourceStrings.Get(10506));

        // Starts a new block only when the current one is used up; this includes the first call,
        // when generated is 0. For example, with hashLength 32, a first call for 40 bytes copies
        // all of block 1, then the loop copies 8 bytes of block 2. A following call for 10 bytes
        // starts at offset 40 % 32 = 8 in block 2.
        if (generated % hashLength == 0)
            ExpandNext();

        // Use what is left of the current block.
        int remaining = len;
        int offset = generated % hashLength;
        int count = Math.Min(hashLength - offset, remaining);
        Array.Copy(block, offset, output, outOff, count);
        generated += count;
        remaining -= count;
        outOff += count;

        while (remaining > 0)
        {
            ExpandNext();
            count = Math.Min(hashLength, remaining);
            Array.Copy(block, 0, output, outOff, count);
            generated += count;
            remaining -= count;
            outOff += count;
        }

        return len;
    }
}

/// <summary>
/// Input key material, salt and info for HkdfGenerator.
/// </summary>
internal class HkdfParameters : IDerivationParameters
{
    private readonly byte[] ikm;
    private readonly bool skipExtract;
    private readonly byte[] salt;
    private readonly byte[] info;

    /// <summary>
    /// Every array is cloned, so later changes by the caller do not affect derivation. A null ikm
    /// throws. A null info becomes an empty array.
    /// </summary>
    private HkdfParameters(byte[] ikm, bool skipExtract, byte[] salt, byte[] info)
    {
        if (ikm == null)
            throw new ArgumentNullException(ResourceStrings.Get(10562));

        this.ikm = Arrays.Clone(ikm);
        this.skipExtract = skipExtract;

        if (salt == null || salt.Length == 0)
            this.salt = null;
        else
            this.salt = Arrays.Clone(salt);

        if (info == null)
            this.info = new byte[0];
        else
            this.info = Arrays.Clone(info);
    }

    public HkdfParameters(byte[] ikm, byte[] salt, byte[] info) :
    this(ikm, false, salt, info)
    {

    }

    /// <summary>
    /// The ikm is used as the HMAC key as it is, so it should already be a pseudorandom key.
    /// </summary>
    public static HkdfParameters CreateSkipExtract(byte[] ikm, byte[] info)
    {
        return new HkdfParameters(ikm, true, null, info);
    }

    public static HkdfParameters Create(byte[] ikm)
    {
        return new HkdfParameters(ikm, false, null, null);
    }

    public virtual byte[] GetIkm()
    {
        return Arrays.Clone(ikm);
    }

    public virtual bool SkipExtract {
        get => skipExtract;
    }

    /// <summary>
    /// Returns null when no salt was kept, which Extract treats as the all-zero key.
    /// </summary>
    public virtual byte[] GetSalt()
    {
        return Arrays.Clone(salt);
    }

    public virtual byte[] GetInfo()
    {
        return Arrays.Clone(info);
    }
}
