using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Morph.CSContracts.Network
{
  /// <summary>
  /// The certificate check of the SDK callback: like SslManager's process-wide callback, it lets a
  /// certificate through when it has no error, or when its only error is the chain and its
  /// fingerprint is the one the user accepted.
  /// </summary>
  internal static class SslManagerCryptoUtil
  {
    public static bool IsSslCertificateValid(
      HttpRequestMessage request,
      X509Certificate2 certificate,
      X509Chain chain,
      SslPolicyErrors sslPolicyErrors,
      string allowedCertificateFingerprint,
      Func<X509Certificate, string> getFingerprint)
    {
      if (sslPolicyErrors == SslPolicyErrors.None)
        return true;

      // A name mismatch or an unavailable certificate is rejected whatever the fingerprint.
      if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors)
        return false;

      if (certificate == null)
        return false;

      return string.Equals(getFingerprint(certificate), allowedCertificateFingerprint, StringComparison.Ordinal);
    }
  }
}
