/*
 * Loads a client PFX into the current user's personal store and supplies two TLS callbacks: one
 * picks the client certificate to present, the other decides whether to trust the server. Server
 * trust requires clean chain flags and allowed policy errors. It also requires a self-signed
 * element whose public key matches a pin in X509Certificate2Helpers.ValidateDalvadexWsCert.
 * allowNameMismatch, set at construction, decides whether a host-name mismatch is tolerated.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Talratix
{
    class ClientServerAuthentication
    {
        public X509Certificate2Collection ClientCertificates { get; protected set; }

        protected bool allowNameMismatch;

        public ClientServerAuthentication(string clientPfx, string password, bool allowNameMismatch)
        {
            this.allowNameMismatch = allowNameMismatch;
            this.ClientCertificates = new X509Certificate2Collection();
            // clientPfx must be Base64 text: a bad string makes Convert throw FormatException and
            // a wrong password makes Import throw, in both cases before anything reaches the
            // store.
            this.ClientCertificates.Import(Convert.FromBase64String(clientPfx), password,
                X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet);
            X509Store userCaStore = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            userCaStore.Open(OpenFlags.ReadWrite);

            foreach (X509Certificate2 _cert in this.ClientCertificates)
            {
                userCaStore.Add(_cert);
            }

            userCaStore.Close();
        }

        public X509Certificate ClientCertificateSelectionCallback(object sender, string targetHost,
            X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            // Always presents the last certificate offered; an empty collection gives index -1,
            // and the indexer throws.
            return localCertificates[localCertificates.Count - 1];
        }

        /// <summary>
        /// Fix up the chain status, adds support for private key auth
        /// </summary>
        public bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Start with base status 
            X509ChainStatusFlags ourChainStatus = X509ChainStatusFlags.NoError;
            // Ends up holding the last element whose Subject equals its Issuer; since
            // ChainElements runs from leaf to root, that is the one nearest the root.
            X509Certificate2 rootCert = null;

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

                X509Certificate2 certInChain = chainElement.Certificate;
                // Self signed certs have to be their own root - they are identical ??
                if (certInChain.Subject == certInChain.Issuer)
                {
                    rootCert = certInChain;
                }
            }

            // Chain errors are masked because the chain is judged from the collected flags, which
            // leave out UntrustedRoot. A self-signed server root therefore fails the platform
            // trust check but can still pass the pin check below.
            SslPolicyErrors errsToCheck = SslPolicyErrors.RemoteCertificateChainErrors;
            if (allowNameMismatch)
                errsToCheck |= SslPolicyErrors.RemoteCertificateNameMismatch;

            // We assume that no errors in chain status indicates valid
            if ((SslPolicyErrors)((int)sslPolicyErrors & ~(int)errsToCheck) != SslPolicyErrors.None
                || ourChainStatus != X509ChainStatusFlags.NoError)
                return false;

            if (rootCert == null)
                return false;
            if (!X509Certificate2Helpers.ValidateDalvadexWsCert(rootCert))
                return false;

            return true;
        }

        /// <summary>
        /// Exactly UntrustedRoot counts as no error, since trust in the root is decided separately
        /// by a pin or thumbprint. Any other value passes through unchanged, even one combining
        /// UntrustedRoot with other bits.
        /// </summary>
        protected X509ChainStatusFlags AddChainStatusFlag(X509ChainStatus chainStatus)
        {
            // Untrusted roots are checked separately
            if (chainStatus.Status == X509ChainStatusFlags.UntrustedRoot)
                return X509ChainStatusFlags.NoError;

            return chainStatus.Status;
        }
    }
}
