/*
 * Manages certificates in the local machine's personal (My) store. It can import a certificate
 * file with its private key, list the certificates that have a private key, look one up by
 * thumbprint, and grant an account read access to a private key. Every thumbprint goes through
 * NormalizeThumbprint, so values returned by ImportCertificate or listed by
 * GetUsableCertificateInfos are uppercase with no whitespace. They can be passed straight back to
 * TryFindCertifcateByThumbprint or GrantCertificatePermissions. Each method opens its own store
 * instance and closes it through a using block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.Cryptography.X509Certificates;
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Helper
{
    [SupportedOSPlatform("windows")]
    public static class CertHelper
    {
        public static string ImportCertificate(string localFilePath, string password)
        {
            FileSystemUtil.CheckFile(localFilePath, true);
            // MachineKeySet puts the private key in the machine key store rather than the user's
            // profile. PersistKeySet keeps that key after this object is disposed in the finally
            // block, so the entry added to the store stays usable.
            var certificate = new X509Certificate2(localFilePath, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            try
            {
                // Validate the certificate has a private key
                if (!certificate.HasPrivateKey)
                {
                    // The certificate is rejected before the store is touched, because
                    // GetUsableCertificateInfos would skip a certificate without a private key
                    // anyway.
                    throw new Exception("Certificate has no private key");
                }

                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // add only if not already present
                    var thumbprint = NormalizeThumbprint(certificate.Thumbprint);
                    // With validOnly set to false, the search matches by thumbprint even when a
                    // certificate is expired or does not chain, so an existing copy is never added
                    // twice.
                    var existing = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                    if (existing.Count == 0)
                    {
                        store.Add(certificate);
                    } 
                    // The normalized thumbprint is returned whether the certificate was added now
                    // or was already present.
                    return thumbprint;
                }
            }
            finally
            {
                certificate.Dispose();
            }
        }

        /// <summary>
        /// Returns an empty list when no certificate qualifies. Certificates without a private key
        /// are skipped, so HasPrivateKey is true on every returned entry.
        /// </summary>
        public static List<CertificateInfo> GetUsableCertificateInfos()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                var certificates = store.Certificates;
                var count = certificates.Count;
                var result = new List<CertificateInfo>();
                for (var i = 0; i < count; i++)
                {
                    using (var cert = new X509Certificate2(certificates[i]))
                    {
                        if (!cert.HasPrivateKey)
                        {
                            continue;
                        }

                        result.Add(new CertificateInfo
                        {
                            Thumbprint = NormalizeThumbprint(cert.Thumbprint),
                            Issuer = cert.Issuer,
                            NotAfter = cert.NotAfter,
                            FriendlyName = cert.FriendlyName,
                            Host = ReadNameInfoSafe(cert, X509NameType.DnsName),
                            IssuedTo = ReadNameInfoSafe(cert, X509NameType.SimpleName),
                            HasPrivateKey = cert.HasPrivateKey,
                        });
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns false, with a null out value, for a blank thumbprint, for no match, or for any
        /// exception while opening or searching the store. If several certificates match, the first
        /// is used. On success the caller gets a new certificate instance and must dispose it.
        /// </summary>
        public static bool TryFindCertifcateByThumbprint(string thumbprint, out X509Certificate2 certificate)
        {
            certificate = null;
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                return false;
            }

            try
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    // OpenExistingOnly opens the store without creating it, and because ReadWrite
                    // is not set the store is read-only.
                    store.Open(OpenFlags.OpenExistingOnly);

                    var normalized = NormalizeThumbprint(thumbprint);
                    var matches = store.Certificates.Find(X509FindType.FindByThumbprint, normalized, false);
                    if (matches.Count >= 1)
                    {
                        certificate = new X509Certificate2(matches[0]);
                        return true;
                    }
                }
            }
            catch (Exception)
            {

            }

            return false;

        }

        /// <summary>
        /// Any failure from GetNameInfo becomes an empty string, so one unusual certificate cannot
        /// abort the whole listing.
        /// </summary>
        private static string ReadNameInfoSafe(X509Certificate2 cert, X509NameType nameType)
        {
            try
            {
                return cert.GetNameInfo(nameType, forIssuer: false);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Strips all whitespace and upper-cases with the invariant culture, so " ab 12 cd "
        /// becomes "AB12CD". A null input gives an empty string.
        /// </summary>
        private static string NormalizeThumbprint(string thumbprint)
        {
            if (thumbprint == null)
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder(thumbprint.Length);
            foreach (var c in thumbprint)
            {
                if (!char.IsWhiteSpace(c))
                {
                    sb.Append(char.ToUpperInvariant(c));
                }
            }

            return sb.ToString();
        }

        public const string TordaNixServerGroupName = "TordaNix Server"; 
        public static void GrantCertificatePermissions(string thumbprint)
        {
            // Builds a machine-local account name of the form MACHINE\TordaNix Server from the
            // current machine name.
            var serviceAccount = $@"{Environment.MachineName}\{TordaNixServerGroupName}";
            PrivateKeyAccessGranter.GrantPrivateKeyAccess(thumbprint, serviceAccount, PrivateKeyAccessPermission.Read, true);
        }
    }

    /// <summary>
    /// Plain data holder filled by GetUsableCertificateInfos. Its string properties default to
    /// empty rather than null.
    /// </summary>
    public sealed class CertificateInfo
    {
        public string Thumbprint { get; set; } = string.Empty;
        public string Issuer { get; set; } = string.Empty;
        /// <summary>
        /// Expiry as X509Certificate2 reports it, in local time.
        /// </summary>
        public DateTime NotAfter { get; set; }
        public string FriendlyName { get; set; } = string.Empty;
        public string Host { get; set; } = string.Empty;
        public string IssuedTo { get; set; } = string.Empty;
        public bool HasPrivateKey { get; set; }
    }
}
