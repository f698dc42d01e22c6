/*
 * Decides whether TLS peers are accepted and supplies the client certificate, through methods
 * shaped like the RemoteCertificateValidationCallback and LocalCertificateSelectionCallback
 * delegates. CertificateValidator imports a password-protected, base64 encoded certificate bundle
 * into the current user's personal store and accepts chains whose only flaw is an untrusted root,
 * provided the self-issued root matches a pinned key. PinnedCertificateValidator adds a PEM trust
 * list and instead accepts a chain containing any trust-list certificate, matched by thumbprint.
 * ChainTrustValidator requires a clean policy result and pins the presented certificate itself.
 * CertificateExtensions pins by the SHA-256 of a certificate's SubjectPublicKeyInfo, which it cuts
 * out of the DER encoding with a small ASN.1 reader.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;


internal class CertificateValidator
{
    private X509Certificate2Collection collection;
    public X509Certificate2Collection Certificates
    {
        get => this.collection;
        protected set => this.collection = value;
    }

    /// <summary>
    /// When true, a host name mismatch is tolerated as well as chain errors;
    /// PinnedCertificateValidator throws on validation unless it is true.
    /// </summary>
    protected bool AllowChainErrors;

    /// <summary>
    /// certificateData must be base64, or Convert.FromBase64String throws FormatException, of a
    /// bundle Import can open with password, such as PKCS#12. Each imported certificate is then
    /// added to CurrentUser\My.
    /// </summary>
    public CertificateValidator(string certificateData, string password, bool allowChainErrors)
    {
        this.AllowChainErrors = allowChainErrors;
        this.Certificates = new X509Certificate2Collection();
#pragma warning disable CA5359 // Do Not Disable Certificate Validation: false positive, as this object is not the certificate validator
        this.Certificates.Import(Convert.FromBase64String(certificateData), password,
            X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);
#pragma warning restore CA5359

        // import the certificates into the personal store
        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 cert in this.Certificates)
        {
            store.Add(cert);
        }
        store.Close();
    }

    /// <summary>
    /// Ignores the issuers the server asked for and returns the last local certificate, so the
    /// order of the collection decides what is presented; an empty collection gives index -1 and
    /// the indexer throws.
    /// </summary>
    public X509Certificate SelectClientCertificate(object sender, string targetHost, X509CertificateCollection localCertificates,
        X509Certificate remoteCertificate, string[] acceptableIssuers)
    {
        return localCertificates[localCertificates.Count - 1];
    }

    /// <summary>
    /// Status flags of the whole chain and of each element are OR-ed, with a bare UntrustedRoot
    /// dropped, so a root outside the machine's trust store still counts as clean. Acceptance then
    /// rests on the self-issued root matching a pinned key.
    /// </summary>
    public bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        X509ChainStatusFlags flags = X509ChainStatusFlags.NoError;
        X509Certificate2 rootCert = null;
        foreach (X509ChainStatus status in chain.ChainStatus)
        {
            flags |= this.FixChainStatusFlags(status);
        }

        foreach (X509ChainElement element in chain.ChainElements)
        {
            if (element.ChainElementStatus != null)
            {
                foreach (X509ChainStatus status in element.ChainElementStatus)
                {
                    flags |= this.FixChainStatusFlags(status);
                }
            }

            X509Certificate2 cert = element.Certificate;
            // A self-issued element (Subject string equals Issuer string) is taken as the root; if
            // several match, the last in chain order wins, and none leaves rootCert null.
            if (cert.Subject == cert.Issuer)
            {
                rootCert = cert;
            }
        }

        // Example: with AllowChainErrors false, RemoteCertificateChainErrors alone passes the mask
        // but adding RemoteCertificateNameMismatch fails; with it true both pass.
        // RemoteCertificateNotAvailable never passes.
        SslPolicyErrors allowed = SslPolicyErrors.RemoteCertificateChainErrors;
        if (this.AllowChainErrors) allowed |= SslPolicyErrors.RemoteCertificateNameMismatch;
        // Chain errors are tolerated only as a policy flag; the detailed flags must still be
        // NoError, so an element reporting NotTimeValid fails here.
        if ((sslPolicyErrors & ~allowed) != 0 || flags != X509ChainStatusFlags.NoError)
        {
            return false;
        }

        if (rootCert == null)
        {
            return false; // we don't have the root cert
        }

        // Pinning is by key hash, so a reissued root keeping the same key still matches.
        if (!CertificateExtensions.IsKnownCertificate(rootCert))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Equality, not a bit test: only a status of exactly UntrustedRoot becomes NoError;
    /// UntrustedRoot|NotTimeValid is returned whole and fails the caller's NoError check.
    /// </summary>
    protected X509ChainStatusFlags FixChainStatusFlags(X509ChainStatus status)
    {
        if (status.Status != X509ChainStatusFlags.UntrustedRoot)
        {
            return status.Status;
        }

        return X509ChainStatusFlags.NoError;
    }
}

// We exclude standard SSL/TLS cert validation chain checks.  See:
// https://docs.microsoft.com/en-US/dotnet/api/system.security.cryptography.x509certificates.x509chainstatusflags?view=netframework-4.8#System_Security_Cryptography_X509Certificates_X509ChainStatusFlags_UntrustedRoot
internal class PinnedCertificateValidator : CertificateValidator
{
    /// <summary>
    /// Trust-list certificates; a chain passes when any of its elements has the same thumbprint as
    /// one of these.
    /// </summary>
    private X509Certificate2Collection equivalentCollection;

    /// <summary>
    /// The one-argument call binds to the collection overload, since C# prefers the candidate
    /// needing no default argument. Trust-list certificates are added to CurrentUser\My after the
    /// base constructor has added the bundle.
    /// </summary>
    public PinnedCertificateValidator(string certificateData, string password, bool allowChainErrors, string trustList)
        : base(certificateData, password, allowChainErrors)
    {
        this.equivalentCollection = GetCertificatesFromPEM(trustList);

        X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        foreach (X509Certificate2 cert in this.equivalentCollection)
        {
            store.Add(cert);
        }
        store.Close();
    }

    /// <summary>
    /// Returns the DER bytes of the first block with the given label, taken as the base64 between
    /// its header and the next footer; a missing header or footer throws ArgumentException.
    /// </summary>
    private static byte[] GetCertificatesFromPEM(string pem, string label = "CERTIFICATE")
    {
        string str = Regex.Replace(pem, "@-----((BEGIN)|(END))([A-z'S ])+-----[\n\r]*", "");
        string fullHeader = string.Format("-----BEGIN {0}-----", label);
        string footer = string.Format("-----END {0}-----", label);

        int startIndex = str.IndexOf(fullHeader, StringComparison.Ordinal);
        if (startIndex < 0)
            throw new ArgumentException("No valid match in pem file for " + fullHeader, nameof(pem));

        startIndex += fullHeader.Length;
        // endIndex is a length: footer position minus start, e.g. footer at 1027 and start 27 give
        // 1000. A missing footer makes IndexOf return -1, so the value is negative and the check
        // throws.
        var endIndex = str.IndexOf(footer, startIndex, StringComparison.Ordinal) - startIndex;
        if (endIndex < 0)
            throw new ArgumentException("No valid match in pem file for " + footer, nameof(pem));

        return Convert.FromBase64String(str.Substring(startIndex, endIndex));
    }

    /// <summary>
    /// Splitting on the header removes it from each piece, so it is prepended again before parsing,
    /// and each piece needs its own END line. Non-empty text before the first header, even a line
    /// break, becomes a piece without a footer and makes the parse throw.
    /// </summary>
    private static X509Certificate2Collection GetCertificatesFromPEM(string pem)
    {
        var result = new X509Certificate2Collection();
        string header = "-----BEGIN CERTIFICATE-----";
        foreach (var orig in pem.Split(new[] { header }, StringSplitOptions.RemoveEmptyEntries))
        {
            X509Certificate2 cert = new X509Certificate2(GetCertificatesFromPEM(header + orig, "CERTIFICATE"));

            result.Add(cert);
        }

        return result;
    }

    /// <summary>
    /// Declared with new, so it hides the base method: only calls through a
    /// PinnedCertificateValidator-typed reference reach it. Past the guard AllowChainErrors is
    /// true, so a name mismatch is always tolerated. No pinned-key check is made here.
    /// </summary>
    public new bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (!this.AllowChainErrors)
        {
            throw new ArgumentException("Supplied certificate has no subject name");
        }

        X509ChainStatusFlags flags = X509ChainStatusFlags.NoError;
        bool equivExists = false;
        foreach (X509ChainStatus status in chain.ChainStatus)
        {
            flags |= this.FixChainStatusFlags(status);
        }

        foreach (X509ChainElement element in chain.ChainElements)
        {
            if (element.ChainElementStatus != null)
            {
                foreach (X509ChainStatus status in element.ChainElementStatus)
                {
                    flags |= this.FixChainStatusFlags(status);
                }
            }

            // Later elements are still scanned for status flags, but once a thumbprint matches
            // they are not compared again.
            if (!equivExists)
            {
                X509Certificate2 cert = element.Certificate;
                foreach (X509Certificate2 cert2 in this.equivalentCollection)
                {
                    if (cert.Thumbprint == cert2.Thumbprint)
                    {
                        equivExists = true;
                    }
                }
            }
        }

        SslPolicyErrors allowed = SslPolicyErrors.RemoteCertificateChainErrors;
        if (this.AllowChainErrors) allowed |= SslPolicyErrors.RemoteCertificateNameMismatch;

        // A chain that could not be built up to a root reports PartialChain, forgiven only when a
        // trust-list certificate appeared. Example: leaf plus trusted intermediate, status
        // PartialChain, only chain errors reported, so flags become NoError and the call returns
        // true.
        if ((flags & X509ChainStatusFlags.PartialChain) != 0
            && equivExists)
        {
            flags &= ~X509ChainStatusFlags.PartialChain;
        }

        if ((sslPolicyErrors & ~allowed) != 0 ||
            flags != X509ChainStatusFlags.NoError || !equivExists)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a fresh chain for cert with caCollection as extra certificates and revocation off; a
    /// successful Build yields NoError, otherwise chain and element statuses are OR-ed with the
    /// same UntrustedRoot filtering.
    /// </summary>
    private X509ChainStatusFlags GetChainStatusWithRoot(X509Certificate2 cert, X509Certificate2Collection caCollection)
    {
        X509Chain certChain = new X509Chain();
        certChain.ChainPolicy = new X509ChainPolicy()
        {
            RevocationMode = X509RevocationMode.NoCheck
        };
        foreach (X509Certificate2 caCert in caCollection)
        {
            int index = certChain.ChainPolicy.ExtraStore.Add(caCert);
        }

        X509ChainStatusFlags result = X509ChainStatusFlags.NoError;
        if (!certChain.Build(cert))
        {
            foreach (X509ChainStatus status in certChain.ChainStatus)
            {
                result |= this.FixChainStatusFlags(status);
            }

            foreach (X509ChainElement element in certChain.ChainElements)
            {
                if (element.ChainElementStatus != null)
                {
                    foreach (X509ChainStatus status in element.ChainElementStatus)
                    {
                        result |= this.FixChainStatusFlags(status);
                    }
                }
            }
        }

        return result;
    }
}

/// <summary>
/// Any SslPolicyErrors value, even a chain error alone, rejects the peer; otherwise the presented
/// certificate, not its root, must match a pinned key.
/// </summary>
internal sealed class ChainTrustValidator
{
    public static bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors != SslPolicyErrors.None)
            return false;

        var cert = new X509Certificate2(certificate);

        if (!CertificateExtensions.IsKnownCertificate(cert))
        {
            return false;
        }

        return true;
    }
}

/// <summary>
/// The hash covers only the DER SubjectPublicKeyInfo, so validity dates, serial and signature do
/// not change it.
/// </summary>
internal static class CertificateExtensions
{
    /// <summary>
    /// Yields 64 lowercase hex characters, two per digest byte via {0:x2}, which is the form the
    /// case labels below are matched against.
    /// </summary>
    public static string ComputeSha256Hex(this X509Certificate2 cert)
    {
        byte[] rawData = GetSubjectPublicKeyInfo(cert);

        using (var sha256 = new SHA256Managed())
        {
            byte[] bs = sha256.ComputeHash(rawData);

            StringBuilder s = new StringBuilder();

            foreach (byte b in bs)
            {
                s.AppendFormat("{0:x2}", b);
            }

            return s.ToString();
        }
    }

    /// <summary>
    /// Unwraps the Certificate SEQUENCE, takes the whole TBSCertificate element, unwraps it, then
    /// discards six fields in X.509 order. The count includes the explicit [0] version field, as
    /// carried by v3 certificates; the seventh element is returned with its own tag and length
    /// bytes.
    /// </summary>
    public static byte[] GetSubjectPublicKeyInfo(this X509Certificate2 cert)
    {
        byte[] data = cert.GetRawCertData();

        // Brute force method of doing this
        byte[] certificate = ReadAsn1(ref data, true);           // certificate contents
        byte[] tbsCertificate = ReadAsn1(ref certificate, false); // TBSCertificate object
        byte[] bb = ReadAsn1(ref tbsCertificate, true);          // TBSCertificate contents
        ReadAsn1(ref bb, false);     // Version
        ReadAsn1(ref bb, false);     // Serial
        ReadAsn1(ref bb, false);     // signature AlgorithmIdentifer
        ReadAsn1(ref bb, false);     // Issuer
        ReadAsn1(ref bb, false);     // Validity
        ReadAsn1(ref bb, false);     // Subject

        return ReadAsn1(ref bb, false);     // Subject PublicKeyInfo
    }

    /// <summary>
    /// Reads one DER tag-length-value element from the front of data and replaces data with the
    /// bytes after it; header true returns only the value, false the whole element. Input under two
    /// bytes is returned whole and leaves data empty.
    /// </summary>
    private static byte[] ReadAsn1(ref byte[] data, bool header)
    {
        int index;
        int len = data.Length;

        // less than a tag and a length byte: hand back what is left
        if (len < 2)
        {
            byte[] rest = data;
            data = new byte[0];
            return rest;
        }

        index = 0;
        // The tag is not checked, so callers must read elements in the order they appear.
        _ = data[index]; // We don't care about this
        index++;
        int length = data[index];
        index++;

        int lenbytes = 1;
        // Long form: the low four bits count the length bytes, read big-endian from offset 2, and
        // lenbytes then adds the first length byte. Example: 30 82 03 A5 gives 0x03A5 = 933,
        // lenbytes 3, value at offset 4, element 937 bytes; short form 02 01 05 gives a 3-byte
        // element.
        if (length >= 0x80)
        {
            lenbytes = length & 0x0F;
            length = 0;

            for (int i = 0; i < lenbytes; i++)
            {
                length = (length << 8) + data[2 + i];
                index++;
            }

            lenbytes++;
        }

        int tag_data_start, tag_data_len;
        if (header)
        {
            tag_data_start = 1 + lenbytes;
            tag_data_len = length;
        }
        else
        {
            tag_data_start = 0;
            tag_data_len = 1 + lenbytes + length;
        }

        // we're done
        byte[] buff = new byte[tag_data_len];
        // Array.Copy throws if the declared length runs past the end of data, so truncated input
        // raises an exception.
        Array.Copy(data, tag_data_start, buff, 0, tag_data_len);

        byte[] rem = new byte[data.Length - (tag_data_start + tag_data_len)];
        if (rem.Length > 0)
        {
            Array.Copy(data, tag_data_start + tag_data_len, rem, 0, rem.Length);
        }

        data = rem;

        return buff;
    }

    /// <summary>
    /// Accepts only with no policy error, at least one element, and at least one element whose key
    /// hash is one of the five listed; which element matches does not matter.
    /// </summary>
    public static bool ValidateChainNames(object sender, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors != SslPolicyErrors.None) return false;
        int count = chain.ChainElements.Count;
        if (count == 0) return false;
        foreach (X509ChainElement element in chain.ChainElements)
        {
            string hash = ComputeSha256Hex(element.Certificate);
            switch (hash)
            {
                case "1ddaf2f199802bb6032e11faf32186d972fcf373a062755f9703762a7e6be5a3":
                case "9f50715409504f850af2b968f228f5672b64a1ac04187688a1d496bdaf992595":
                case "c428d03c469956ea0d06aaca1fb7da9c8e26664241e4b502284e3b9f566a73fd":
                case "01f736a2ba3d80c5c1408d4ff0446744de05b8ca52d9490d6823701b59f153ec":
                case "7936562614c51573e9bc95ad93ca6073d363af24baa326335a49b36b2d005183":
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Holds the five hashes of ValidateChainNames plus one more; matching is exact and
    /// case-sensitive, which fits ComputeSha256Hex's lowercase output.
    /// </summary>
    public static bool IsKnownCertificate(X509Certificate2 cert)
    {
        string hash = cert.ComputeSha256Hex();
        switch (hash)
        {
            case "1ddaf2f199802bb6032e11faf32186d972fcf373a062755f9703762a7e6be5a3":
            case "9f50715409504f850af2b968f228f5672b64a1ac04187688a1d496bdaf992595":
            case "c428d03c469956ea0d06aaca1fb7da9c8e26664241e4b502284e3b9f566a73fd":
            case "01f736a2ba3d80c5c1408d4ff0446744de05b8ca52d9490d6823701b59f153ec":
            case "7936562614c51573e9bc95ad93ca6073d363af24baa326335a49b36b2d005183":
            case "16d4494971035d1646fcb7e162a41dff87db8871c8b0b041606cd1c7beab6fa1":
                return true;
            default:
                return false;
        }
    }
}
