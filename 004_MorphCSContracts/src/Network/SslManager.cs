/*
 * Process-wide TLS policy. A single lazily created instance applies a configuration to
 * ServicePointManager's allowed protocols and handles its certificate validation callback. In that
 * callback a failing certificate is permitted, refused or looked up in a whitelist by host and
 * SHA-256 fingerprint, using whatever configuration Update set last. A static factory separately
 * builds a callback around one fingerprint for HttpRequestMessage-based clients.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Morph.CSContracts.Network
{
  public class SslManager : ISslManager, ISslCertificateValidator
  {
    /// <summary>
    /// Update runs before the handler is attached, so the callback never meets a null _config; the
    /// Lazy below makes this happen once per process.
    /// </summary>
    private SslManager()
    {
      Update(SslManagerConfiguration.Default);
      ServicePointManager.ServerCertificateValidationCallback
        += ServerCertificateValidationCallback;
    }

    private static readonly Lazy<SslManager> Implementation
      = new Lazy<SslManager>(() => new SslManager(), System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

    public static ISslManager Instance
    {
      get { return Implementation.Value; }
    }

    private SslManagerConfiguration _config;

    public void Update(SslManagerConfiguration config)
    {
      _config = config;
      // Only the TLS 1.0 to 1.3 bits survive the mask, so the Ssl3 bit from AllowSsl30 never
      // reaches the global setting: AllowAll gives Ssl3|Tls|Tls11|Tls12|Tls13, which is masked to
      // Tls|Tls11|Tls12|Tls13.
      ServicePointManager.SecurityProtocol
        = config.SslProtocols.AllowedSecurityProtocolTypes 
          & (SecurityProtocolType.Tls 
          | SecurityProtocolType.Tls11 
          | SecurityProtocolType.Tls12 
          | SecurityProtocolType.Tls13);
    }

    /// <summary>
    /// The whitelist is consulted only when a chain error is the sole error and handling is neither
    /// PermitAll nor Forbid; any other error value, alone or combined with a chain error, is
    /// refused at the second check. The configuration builds a whitelist only for
    /// PermitWhitelisted.
    /// </summary>
    public bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // If there were no errors, permit the connection.
      if (sslPolicyErrors == SslPolicyErrors.None)
        return true;

      // If the error is something else than a certificate chain error, deny the connection.
      if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors)
        return false;

      // If certificate validation is turned off, permit the connection.
      if (_config.InvalidCertificateHandling == InvalidSslCertificateHandling.PermitAll)
        return true;

      // If no certificates are allowed at all, deny the connection.
      if (_config.InvalidCertificateHandling == InvalidSslCertificateHandling.Forbid)
        return false;

      // If server certificate is null (is this possible?), deny the connection.
      if (certificate == null)
        return false;

      // Otherwise, TRY finding the certificate in the whilelist.
      return _config.CertificatesWhilelist.IsWhitelisted(
          GetHostFromSender(sender),
          GetSha256Fingerprint(certificate)
        );
    }

    private static String GetHostFromSender(Object a)
    { 
      switch (a)
      {
        case String s: return s;
        case HttpWebRequest req: return req.Address.Host;
        default: return null;
      }
    }

    private static string GetSha256Fingerprint(X509Certificate certificate)
    {
      if (certificate == null)
        throw new ArgumentNullException("Cannot get fingerprint of the null certificate.");
      
      using (var sha256 = SHA256.Create())
      {
        var certRawData = certificate.GetRawCertData();
        var hash = sha256.ComputeHash(certRawData);
        // BitConverter gives "AB-CD-..." for the 32-byte hash; removing the dashes and lowering
        // the case yields 64 lowercase hex characters, the length IsFingerprintValid requires.
        return BitConverter.ToString(hash).Replace("-", String.Empty).ToLowerInvariant();          
      }
    }

    public static Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool>
      CreateCertificateValidationCallbackForSdk(String allowedCertificateFingerprint)
    {
      if (String.IsNullOrWhiteSpace(allowedCertificateFingerprint))
        return null;

      // The fingerprint is canonized once; the lambda captures the result and passes
      // GetSha256Fingerprint, so each handshake is compared in the same fingerprint format.
      var whitelist = SslCertificatesWhitelist.CanonizeFingerprint(allowedCertificateFingerprint);

      return (a, b, c, d) => SslManagerCryptoUtil.IsSslCertificateValid(a, b, c, d, whitelist, GetSha256Fingerprint);
    }
  }
}
