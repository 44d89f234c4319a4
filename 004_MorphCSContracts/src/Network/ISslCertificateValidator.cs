using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Morph.CSContracts.Network
{
    /// <summary>
    /// Contains the method for setting up a SSL certificate validation procedure.
    /// </summary>
    public interface ISslCertificateValidator
    {
        /// <summary>
        /// Implements the validation corresponding to a callback delegate.
        /// </summary>
        /// <param name="sender">The sender of the certificate.</param>
        /// <param name="certificate">The certificate to validate.</param>
        /// <param name="chain">The chain to validate.</param>
        /// <param name="sslPolicyErrors">The SSL policy errors if any.</param>
        /// <returns>True, if the certificate is valid.</returns>
        bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
    }
}
