#nullable enable

using System;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Morph.CSContracts.Network;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Helpers for the addresses the connectors and clients build, and the process-wide TLS settings
    /// (which SslManager holds).
    /// </summary>
    public static partial class NetworkUtil
    {
        public const string MediaTypeOctetStream = "application/octet-stream";

        /// <summary>
        /// Sets up the process-wide TLS handling: the SslManager attaches its certificate check and
        /// applies its default protocols the first time it is reached.
        /// </summary>
        public static void ConfigureNetwork()
        {
            _ = SslManager.Instance;
        }

        /// <summary>
        /// The certificate check of the current SSL settings, in the shape the mail and socket clients take.
        /// </summary>
        public static bool ServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            => SslManager.Instance.ServerCertificateValidationCallback(sender, certificate, chain, sslPolicyErrors);

        /// <summary>
        /// The host name for a redirect to this machine: "localhost" when it resolves to a loopback
        /// address, otherwise the IPv4 loopback address itself.
        /// </summary>
        public static string GetAvailableLoopbackHostname()
        {
            try
            {
                if (Dns.GetHostAddresses("localhost").Any(IPAddress.IsLoopback))
                {
                    return "localhost";
                }
            }
            catch (Exception)
            {
                // An unresolvable "localhost" falls back to the address.
            }

            return IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// An absolute URI from a server address, which may lack its scheme: "host:8080/path" is
        /// taken as http://host:8080/path. Null or blank gives null.
        /// </summary>
        public static Uri? CreateUriFromHost(string? host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }

            host = host.Trim();
            if (host.IndexOf(Uri.SchemeDelimiter, StringComparison.Ordinal) < 0)
            {
                host = Uri.UriSchemeHttp + Uri.SchemeDelimiter + host;
            }

            return new Uri(host, UriKind.Absolute);
        }

        /// <summary>
        /// The same address with its path ending in a slash, so relative addresses resolve below it
        /// rather than beside it.
        /// </summary>
        public static Uri MakeUriWithSlash(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            if (uri.AbsolutePath.EndsWith("/", StringComparison.Ordinal))
            {
                return uri;
            }

            var builder = new UriBuilder(uri);
            builder.Path += "/";
            return builder.Uri;
        }

        public static Uri MakeUriWithSlash(string uri)
            => MakeUriWithSlash(CreateUriFromHost(uri) ?? throw new ArgumentException("An address is required.", nameof(uri)));
    }
}
