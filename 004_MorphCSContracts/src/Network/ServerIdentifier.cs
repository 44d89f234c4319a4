using System;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// Identifies a server endpoint (scheme, host and port, and the fingerprint of an invalid
    /// certificate the user chose to accept) for the sessions and credentials kept per server.
    /// None stands for "no server identified yet".
    /// </summary>
    public sealed class ServerIdentifier : IEquatable<ServerIdentifier>
    {
        public static readonly ServerIdentifier None = new ServerIdentifier(string.Empty, null);

        private ServerIdentifier(string serverUrl, string? allowedIncorrectCertificateFingerprint)
        {
            ServerUrl = serverUrl;
            AllowedIncorrectCertificateFingerprint = allowedIncorrectCertificateFingerprint;
        }

        /// <summary>
        /// The server's base address, such as https://host:6330.
        /// </summary>
        public string ServerUrl { get; }

        /// <summary>
        /// The certificate fingerprint accepted although the certificate fails validation; null when none is.
        /// </summary>
        public string? AllowedIncorrectCertificateFingerprint { get; }

        public bool IsNone => ServerUrl.Length == 0;

        public static ServerIdentifier FromHostPortCert(string host, int port, bool useHttps, string? allowedIncorrectCertificateFingerprint)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return None;
            }

            var url = new UriBuilder(useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, host.Trim(), port).Uri.GetLeftPart(UriPartial.Authority);
            var fingerprint = string.IsNullOrWhiteSpace(allowedIncorrectCertificateFingerprint) ? null : allowedIncorrectCertificateFingerprint.Trim();
            return new ServerIdentifier(url.ToLowerInvariant(), fingerprint);
        }

        /// <summary>
        /// One string per identifier, usable as a key: the address, and the accepted fingerprint when there is one.
        /// </summary>
        public string ToCanonicalString()
            => AllowedIncorrectCertificateFingerprint == null ? ServerUrl : ServerUrl + "#" + AllowedIncorrectCertificateFingerprint.ToUpperInvariant();

        public bool Equals(ServerIdentifier? other)
            => other is not null && string.Equals(ToCanonicalString(), other.ToCanonicalString(), StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as ServerIdentifier);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ToCanonicalString());

        public override string ToString() => IsNone ? "(none)" : ServerUrl;
    }
}
