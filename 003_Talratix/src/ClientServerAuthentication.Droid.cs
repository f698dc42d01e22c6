/*
 * Sets up client-certificate TLS where trust in the server comes from a PEM chain passed to the
 * constructor, not from a pinned root key. The base constructor first imports the PFX. This
 * constructor then parses the PEM chain into crtChainCollection and adds those certificates to the
 * current user's personal store as well. RemoteCertificateValidationCallback accepts a server only
 * if some chain element has the thumbprint of a certificate in that collection, and no error
 * remains apart from the tolerated ones.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Talratix
{
    class ClientServerAuthenticationDroid : ClientServerAuthentication
    {
        /// <summary>
        /// Filled once in the constructor and read by the validation callback for thumbprint
        /// matching.
        /// </summary>
        X509Certificate2Collection crtChainCollection;

        public ClientServerAuthenticationDroid(string clientPfx, string password, bool allowNameMismatch, string crtChain) : base(clientPfx, password, allowNameMismatch)
        {
            // A malformed PEM chain throws here, after the base class has already stored the PFX
            // certificates but before any chain certificate is added.
            crtChainCollection = GetPEMCerts(crtChain);

            X509Store userCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            userCaStore.Open(OpenFlags.ReadWrite);

            foreach (X509Certificate2 _cert in crtChainCollection)
            {
                userCaStore.Add(_cert);
            }

            userCaStore.Close();
        }

        /// <summary>
        /// Removes tabs, LF and CR but not spaces, then Base64-decodes the text between the first
        /// header for section and the next footer after it. When the footer is missing, IndexOf
        /// gives -1, so end becomes -1 minus start, which is negative, and an ArgumentException
        /// names the footer. For example, a header, then a newline, QUJD, a newline and the footer
        /// leaves just the four characters QUJD between the markers, which decode to three bytes.
        /// </summary>
        static byte[] GetBytesFromPEM(string pem, string section = "CERTIFICATE")
        {
            var regex = Regex.Replace(pem, @"\t|\n|\r","");
            string header = String.Format("-----BEGIN {0}-----", section);
            string footer = String.Format("-----END {0}-----", section);

            int start = regex.IndexOf(header, StringComparison.Ordinal);
            if (start < 0)
                throw new ArgumentException("Cannot find " + header, "pem");            
            start += header.Length;

            int end = regex.IndexOf(footer, start, StringComparison.Ordinal) - start;
            if (end < 0)
                throw new ArgumentException("Cannot find " + footer, "pem");

            return Convert.FromBase64String(regex.Substring(start, end));
        }

        /// <summary>
        /// Splitting on the bare "-----BEGIN" marker removes it from each piece, so it is put back
        /// before parsing, and every piece must then hold a CERTIFICATE header and footer. Any
        /// non-empty text before the first marker, even one newline, becomes a piece of its own and
        /// makes GetBytesFromPEM throw.
        /// </summary>
        static X509Certificate2Collection GetPEMCerts(string crtChain)
        {
            X509Certificate2Collection crtChainCollection = new X509Certificate2Collection();

            string pemChain = "-----BEGIN";

            var crtChainNodes = crtChain.Split(new[] { pemChain },StringSplitOptions.RemoveEmptyEntries);

            foreach (string node in crtChainNodes)
            {
                X509Certificate2 cert = new X509Certificate2(ClientServerAuthenticationDroid.GetBytesFromPEM(pemChain + node ,"CERTIFICATE"));
                crtChainCollection.Add(cert);
            }

            return crtChainCollection;
        }

        /// <summary>
        /// Fix up the chain status, adds support for private key auth
        /// </summary>
        public bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // This method is declared without override, so it hides the base version and only
            // calls made through this type reach it. The guard means allowNameMismatch is true for
            // the rest of the method, so a name mismatch is always tolerated below.
            if (!allowNameMismatch)
                throw new ArgumentException("Only meant for use with local input client or server");

            // Start with base status 
            X509ChainStatusFlags ourChainStatus = X509ChainStatusFlags.NoError;
            // Becomes true as soon as any chain element's thumbprint equals one in
            // crtChainCollection. Once it is true, later elements only contribute status flags.
            bool gotChain = false;

            foreach (var chainStatus in chain.ChainStatus)
            {
                ourChainStatus |= AddChainStatusFlag(chainStatus);
            }

            foreach (var chainElement in chain.ChainElements)
            {
                if (chainElement.ChainElementStatus != null)
                {
                    foreach (var elementChainStatus in chainElement.ChainElementStatus)
                    {
                        ourChainStatus |= AddChainStatusFlag(elementChainStatus);
                    }
                }

                if (!gotChain)
                {
                    X509Certificate2 certInChain = chainElement.Certificate;
                    X509Certificate2Enumerator en = crtChainCollection.GetEnumerator();
                    while (en.MoveNext())
                    {
                        if (certInChain.Thumbprint == en.Current.Thumbprint)
                            gotChain = true;
                    }
                }
            }

            // The chain must contain one of our own certificates
            if (!gotChain)
                return false;

            // An incomplete chain is forgiven because one of the supplied certificates was found
            // in it; gotChain is always true by this point.
            if ((ourChainStatus & X509ChainStatusFlags.PartialChain) == X509ChainStatusFlags.PartialChain && gotChain)
                ourChainStatus &= ~X509ChainStatusFlags.PartialChain;

            // Chain and name bits are masked off because the chain is judged from the collected
            // flags and the thumbprint match. For example, ChainErrors plus NameMismatch masks to
            // None and passes, while RemoteCertificateNotAvailable stays set and fails.
            SslPolicyErrors errsToCheck = SslPolicyErrors.RemoteCertificateChainErrors;
            if (allowNameMismatch)
                errsToCheck |= SslPolicyErrors.RemoteCertificateNameMismatch;

            // We assume that no errors in chain status indicates valid
            if ((SslPolicyErrors)((int)sslPolicyErrors & ~(int)errsToCheck) != SslPolicyErrors.None
                || ourChainStatus != X509ChainStatusFlags.NoError)
                return false;

            return true;
        }

        /// <summary>
        /// Builds a new chain for cert with revocation checks off and crtChain added as extra
        /// certificates. It returns NoError when Build succeeds; otherwise it returns the OR of
        /// every status except UntrustedRoot. So a failure caused only by UntrustedRoot also
        /// returns NoError.
        /// </summary>
        X509ChainStatusFlags RunClientCertValidation(X509Certificate2 cert, X509Certificate2Collection crtChain)
        {
            X509ChainStatusFlags resultFlags;

            var chain = new X509Chain();
            chain.ChainPolicy = new X509ChainPolicy()
            {
                RevocationMode = X509RevocationMode.NoCheck
            };

            foreach (var chainCertificate in crtChain)
            {
                chain.ChainPolicy.ExtraStore.Add(chainCertificate);
            }

            resultFlags = X509ChainStatusFlags.NoError;
            if (!chain.Build(cert))
            {
                foreach (var chainStatus in chain.ChainStatus)
                {
                    resultFlags |= AddChainStatusFlag(chainStatus);
                }

                foreach (var chainElement in chain.ChainElements)
                {
                    if (chainElement.ChainElementStatus != null)
                    {
                        foreach (var elementChainStatus in chainElement.ChainElementStatus)
                        {
                            resultFlags |= AddChainStatusFlag(elementChainStatus);
                        }
                    }
                }
            }

            return resultFlags;
        }
    }
}
