/*
 * Small standalone helpers: bit-field extraction from byte arrays, conversion of a Java UUID to a
 * .NET Guid, SHA-1 hashing to Base64, natural ordering of strings with embedded numbers, and MAC
 * address formatting. They share no state and can be called in any order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using Android.OS;

internal static class BitExtractor
{
    public static int ReadBits(this byte[] arr, int start, int count, bool isBigEndian)
    {
        if (start < 0) throw new ArgumentException("Start must be non-negative integer");
        if (count < 0 || count > 32) throw new ArgumentException("Start must be non-negative integer");
        if (start + count > arr.Length * 8) throw new ArgumentException("Values extend beyond source array boundaries");
        if (isBigEndian) arr = arr.Reverse().ToArray();

        int dstBit = 0;
        int srcByte = start / 8;
        int srcBit = start % 8;
        int value = 0;

        arr = arr.Skip(srcByte).ToArray();
        int j = 0;
        // Bits are read most significant first within each byte, starting at bit start of the
        // possibly reversed array; e.g. byte 0b10110000 with start 1 and count 3 yields 0b011 = 3.
        while (dstBit < count)
        {
            for (int i = srcBit; dstBit < count && i < 8; i++, dstBit++)
            {
                value = (value << 1) | ((arr[j] >> ((8 - i) - 1)) & 1);
            }
            srcBit = 0;
            j++;
        }

        return value;
    }
}

internal static class UuidExtensions
{
    public static Guid ToGuid(this Java.Util.UUID uuid)
    {
        byte[] uuidWordBuffer = new byte[16];
        using (MemoryStream ms = new MemoryStream(uuidWordBuffer))
        using (BinaryWriter bw = new BinaryWriter(ms))
        {
            bw.Write(uuid.MostSignificantBits);
            bw.Write(uuid.LeastSignificantBits);
        }

        // BinaryWriter stores each long little-endian, so the bytes are reordered into Guid's
        // layout: the first three fields little-endian, then eight bytes in order. As a result,
        // the Guid prints the same text as the UUID.
        return new Guid(new byte[] { uuidWordBuffer[4], uuidWordBuffer[5], uuidWordBuffer[6], uuidWordBuffer[7], uuidWordBuffer[2], uuidWordBuffer[3], uuidWordBuffer[0], uuidWordBuffer[1], uuidWordBuffer[15], uuidWordBuffer[14], uuidWordBuffer[13], uuidWordBuffer[12], uuidWordBuffer[11], uuidWordBuffer[10], uuidWordBuffer[9], uuidWordBuffer[8] });
    }
}

internal static class Sha1Hasher
{
    public static string ComputeSha1Base64(string content)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(content);
        using (SHA1 hash = new SHA1CryptoServiceProvider())
        {
            // The result is the Base64 form of the 20-byte SHA-1 digest of the UTF-8 bytes of
            // content.
            return Convert.ToBase64String(hash.ComputeHash(bytes));
        }
    }
}

internal static class NaturalSort
{

    public static IOrderedEnumerable<T> OrderNatural<T>(this IEnumerable<T> source, Func<T, string> selector)
    {
        // Digit runs are left-padded to the longest run found in any item, so "a2" and "a10"
        // compare as "a02" and "a10"; an empty source gives width 0.
        int max = source
            .SelectMany(i => Regex.Matches(selector(i), @"\d+").Cast<Match>().Select(m => (int?)m.Value.Length))
            .Max() ?? 0;

        return source.OrderBy<T, string>(i => Regex.Replace(selector(i), @"\d+", m => m.Value.PadLeft(max, '0')));
    }
}

internal static class MacAddressFormatter
{
    public static string FormatMacAddress(ulong MACInput)
    {
        byte[] byteMAC = BitConverter.GetBytes(MACInput);
        // Bytes are put in little-endian order, and the low six bytes are printed most significant
        // first; 0x001A2B3C4D5E becomes 00:1A:2B:3C:4D:5E and the top two bytes are dropped.
        if (!BitConverter.IsLittleEndian) byteMAC = byteMAC.Reverse().ToArray();
        return String.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", byteMAC[5], byteMAC[4], byteMAC[3], byteMAC[2], byteMAC[1], byteMAC[0]);
    }
}
