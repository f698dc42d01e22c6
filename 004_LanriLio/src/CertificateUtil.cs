/*
 * Decodes PEM text into DER certificate bytes, compares byte arrays without stopping early, and
 * uses BouncyCastle to count self-issued certificates and to build a certification path.
 * SplitPemCertificates sends each BEGIN CERTIFICATE block through DecodePemBlock. The byte arrays
 * it returns form the chain that CountSelfSigned and BuildCertPath parse. A separate abstract
 * provider type exposes a default instance that resolves an IByteTransport.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static class CertificateUtil
{
    public static byte[] DecodePemBlock(string value, string sectionName = "CERTIFICATE")
    {
        // Strip PEM formatting and header
        string passwd = System.Text.RegularExpressions.Regex.Replace(value, @"^-.*-[\s]*$|[\s]*", "");
            
        // State our headers
        string header = string.Format(@"-----BEGIN{0}-----", sectionName.Replace(" ", ""));
        string footer = string.Format(@"-----END{0}-----", sectionName.Replace(" ", ""));

            
        // Find the header
        int start = passwd.IndexOf(header, StringComparison.Ordinal);
        if (start < 0)
        {
            throw new ArgumentException(@"Could not find a PEM section with header" + header,
                nameof(value));
        }
        // First character after the header
        start += header.Length;

        // Find the footer
        int length = passwd.IndexOf(footer, start, StringComparison.Ordinal) - start;
        if (length < 0)
        {
            throw new ArgumentException(@"Could not find a PEM section with header" + footer, nameof(value));
        }
            
        // Decode
        return Convert.FromBase64String(passwd.Substring(start, length));
    }

    public static List<byte[]> SplitPemCertificates(string value)
    {
        List<byte[]> certChain = new List<byte[]>();
        // Splitting on the marker removes it, so it is added back before DecodePemBlock. Empty
        // pieces are skipped, so empty input gives an empty list, but any other text before the
        // first marker is decoded as its own block.
        foreach (string element in value.Split(new string[] { "-----BEGIN CERTIFICATE-----" }, StringSplitOptions.RemoveEmptyEntries))
        {
            certChain.Add(DecodePemBlock(@"-----BEGIN CERTIFICATE-----" + element));
        }
        return certChain;
    }

    public static bool ConstantTimeEquals(byte[] expected, byte[] actual)
    {
        // Unequal lengths make r nonzero from the start (lengths 3 and 4 give 7). The loop then
        // covers the shorter array with no early exit, OR-ing in every byte difference.
        uint r = (uint)(expected.Length ^ actual.Length);
        for (int i = 0; i < expected.Length && i < actual.Length; ++i)
            r |= (uint)(expected[i] ^ actual[i]);
        return r == 0;
    }

    public static int CountSelfSigned( ICollection<byte[]> chain)
    {
        Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
        int rootCount = 0;
        foreach (byte[] cert in chain)
        {
            Org.BouncyCastle.X509.X509Certificate x509cert = certParser.ReadCertificate(cert);

            // Only the issuer and subject names are compared, and no signature is checked.
            if (x509cert.IssuerDN.Equivalent(x509cert.SubjectDN))
            {
                rootCount += 1;
            }
        }

        return rootCount;
    }

    public static IEnumerable<Org.BouncyCastle.X509.X509Certificate> BuildCertPath(byte[] certificate, ICollection<byte[]> chain)
    {
        try {
            Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
            Org.BouncyCastle.Pkix.PkixCertPathBuilder builder = new Org.BouncyCastle.Pkix.PkixCertPathBuilder();
            List<Org.BouncyCastle.X509.X509Certificate> certList = new List<Org.BouncyCastle.X509.X509Certificate>();
            Org.BouncyCastle.Utilities.Collections.HashSet anchors = new Org.BouncyCastle.Utilities.Collections.HashSet();
            foreach (byte[] cert in chain)
            {
                Org.BouncyCastle.X509.X509Certificate x509cert = certParser.ReadCertificate(cert);
                // Self-issued certificates become trust anchors, and all the others go into the
                // store that the builder searches for intermediates.
                if (x509cert.IssuerDN.Equivalent(x509cert.SubjectDN))
                {
                    anchors.Add(new Org.BouncyCastle.Pkix.TrustAnchor(x509cert, null));
                }
                else
                {
                    certList.Add(x509cert);
                }
            }

            Org.BouncyCastle.X509.Store.X509CertStoreSelector selector = new Org.BouncyCastle.X509.Store.X509CertStoreSelector();
            selector.Certificate = certParser.ReadCertificate(certificate);
            // The target is also added to the store so the builder can find it through the
            // selector.
            certList.Add(selector.Certificate);

            Org.BouncyCastle.X509.Store.X509CollectionStoreParameters collectionStoreParameters = new Org.BouncyCastle.X509.Store.X509CollectionStoreParameters(certList);
            Org.BouncyCastle.Pkix.PkixBuilderParameters parameters = new Org.BouncyCastle.Pkix.PkixBuilderParameters(anchors, selector);
            // With revocation checking off, no CRLs are needed for the build.
            parameters.IsRevocationEnabled = false;
            parameters.AddStore(Org.BouncyCastle.X509.Store.X509StoreFactory.Create("Certificate/Collection", collectionStoreParameters));

            Org.BouncyCastle.Pkix.PkixCertPathBuilderResult result = builder.Build(parameters);

            return result.CertPath.Certificates.Cast<Org.BouncyCastle.X509.X509Certificate>();
        }
        catch (Exception e)
        {
            // Any parse or build failure is logged and null is returned instead of an exception,
            // so callers must check for null.
            logger.Error(e);
        }

        return null;
    }

    private static readonly LanriLio.Util.Logger logger =
        LanriLio.Util.Logger.GetInstance("Crypto", "Root");
}

internal abstract class CertificateProviderBase
{
    /// <summary>
    /// Each concrete provider decides which transport it returns.
    /// </summary>
    public abstract IByteTransport Resolve();

    public static CertificateProviderBase Default
    {
        get
        {
            // Every read returns the shared JavaSocketFactory instance.
            return JavaSocketFactory.Instance;
        }
    }

    /// <summary>
    /// Protected, so only derived classes can create instances.
    /// </summary>
    protected CertificateProviderBase()
    {
    }
}
