/*
 * Pins TLS certificates by public key. AsnNext walks a certificate's DER bytes to cut out the
 * SubjectPublicKeyInfo element, which GetPublicKeyPinningSha256 hashes with SHA-256 into lowercase
 * hex. One validator checks every element of a server chain against fixed hashes; the other checks
 * a single certificate.
 */
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System;


namespace Talratix
{
    static class X509Certificate2Helpers
    {
        /// <summary>
        /// Output is 64 lowercase hex characters, two per hash byte, so it matches the pinned
        /// strings only by exact ordinal equality.
        /// </summary>
        public static string GetPublicKeyPinningSha256(this X509Certificate2 Certificate)
        {
            byte[] publicKey = Certificate.GetSubjectPublicKeyInfoRaw();

            using (SHA256Managed sha = new SHA256Managed())
            {
                byte[] hash = sha.ComputeHash(publicKey);

                StringBuilder builder = new StringBuilder();
                foreach (byte b in hash)
                {
                    builder.AppendFormat("{0:x2}", b);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// The first unwrap opens the outer Certificate SEQUENCE. tbsCertificate is then taken
        /// whole and unwrapped, and its first six elements are skipped, so the seventh is returned
        /// with its own tag and length.
        /// </summary>
        public static byte[] GetSubjectPublicKeyInfoRaw(this X509Certificate2 Certificate)
        {
            byte[] memory = Certificate.GetRawCertData();

            byte[] x509 = AsnNext(ref memory, true);
            byte[] tbs = AsnNext(ref x509, false);
            byte[] fields = AsnNext(ref tbs, true);
            AsnNext(ref fields, false); // version
            AsnNext(ref fields, false); // serial number
            AsnNext(ref fields, false); // signatureAlg
            AsnNext(ref fields, false); // issuer
            AsnNext(ref fields, false); // validity
            AsnNext(ref fields, false); // subject
            // next is spki info. 
            return AsnNext(ref fields, false);
        }

        /// <summary>
        /// Takes the first TLV off buffer, returning only the content when unwrap is set and the
        /// whole element otherwise. For 30 03 02 01 05 the type is 0x30, the length 3 and skip 1.
        /// With unwrap it returns 02 01 05 (res 2, drop 3); without unwrap it returns all five
        /// bytes (drop 1+1+3). A buffer of fewer than two bytes is returned as it is.
        /// </summary>
        static byte[] AsnNext(ref byte[] buffer, bool unwrap)
        {
            byte[] cert;

            if (buffer.Length < 2)
            {
                cert = buffer;
                buffer = new byte[0];
                return cert;
            }

            int index = 0;
            byte type = buffer[index++];
            int length = buffer[index++];
            int skip = 1;
            // Long form: the low bits count the length bytes, which are read big-endian. For 82 01
            // 0A, skip is 2 and length is 0x010A = 266; skip then becomes 3 to cover the 0x82
            // byte.
            if (length >= 0x80)
            {
                skip = length & 0x0f;
                length = 0;
                for (var i = 0; i < skip; i++)
                {
                    length = (length << 8) + buffer[2 + i];
                    index++;
                }
                skip = skip + 1;
            }

            int res, drop;
            if (unwrap)
            {
                res = 1 + skip;                 // drop the tag and length
                drop = length;
            }
            else
            {
                res = 0;                    // return everything
                drop = 1 + skip + length;      // drop the tag, and length, and content
            }

            cert = new byte[drop];
            Array.Copy(buffer, res, cert, 0, drop);

            // In both modes the new buffer starts right after the whole element, so repeated calls
            // step through sibling elements.
            byte[] remainder = new byte[buffer.Length - (res + drop)];
            if (remainder.Length > 0)
            {
                Array.Copy(buffer, res + drop, remainder, 0, remainder.Length);
            }
            buffer = remainder;

            return cert;
        }

        /// <summary>
        /// Rejects any policy error and an empty chain. It returns true as soon as any element,
        /// leaf or issuer, has a hash among the five pinned values.
        /// </summary>
        public static bool ValidateDalvadexRESTCertChain(object sender, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != SslPolicyErrors.None)
                return false;

            if (chain.ChainElements.Count == 0)
                return false;

            X509ChainElementEnumerator e = chain.ChainElements.GetEnumerator();
            while (e.MoveNext())
            {
                string key = e.Current.Certificate.GetPublicKeyPinningSha256();
                if (key != null)
                {
                    if (key == "fbe3018031f9586bcbf41727e417b7d1c45c2f47f93be372a17b96b50757d5a2" ||
                        key == "7f4296fc5b6a4e3b35d3c369623e364ab1af381d8fa7121533c9d6c633ea2461" ||
                        key == "36abc32656acfc645c61b71613c4bf21c787f5cabbee48348d58597803d7abc9" ||
                        key == "f7ecded5c66047d28ed6466b543c40e0743abe81d109254dcf845d4c2c7853c5" ||
                        key == "2b071c59a0a0ae76b0eadb2bad23bad4580b69c3601b630c2eaf0613afa83f92")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks only this one certificate's key hash against six pinned values; the caller
        /// chooses which certificate to pass.
        /// </summary>
        public static bool ValidateDalvadexWsCert(X509Certificate2 cert)
        {
            string key = cert.GetPublicKeyPinningSha256();
            if (key != null)
            {
                if (key == "78cc4ced024d0ab5da83c4382dd247e9d1f4e3a2ae572930d94e506393b2352e" ||
                    key == "3c680e2c2d3ae1c2c758b3dda70391c4fbbd4728a3f44b75eb7a8476d87fb910" ||
                    key == "6f648891bfe34a845078a00b6c642aa39d22da520fb8f33879f5465c88054b78" ||
                    key == "3f932cf19b6f6b36f2670c6f5b75c66d74edf77926787e067b4c7914cce03c52" ||
                    key == "a6b47cad687a44272546102a2509fb9b6681066ee8ba8a103a3bbdff3756bf7c" ||
                    key == "e30f811c45bf98c8bb75d9f2dfd23e3c0b18f6c16a9e974ac250f1f261b84e75")
                {
                    return true;
                }
            }

            return false;
        }
    }
}
