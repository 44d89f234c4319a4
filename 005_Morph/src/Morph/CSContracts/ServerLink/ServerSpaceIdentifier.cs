using System;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// A space on a server, as a connection to it is asked for: the server's address (with the
    /// fingerprint of an invalid certificate the user accepted), the space name, and, for spaces
    /// signed in to the old way, the legacy mode and the space password. None stands for "no space
    /// selected". Two identifiers are equal when they name the same server, space (ignoring case),
    /// legacy mode and password.
    /// </summary>
    public sealed partial class ServerSpaceIdentifier : IEquatable<ServerSpaceIdentifier>
    {
        public static readonly ServerSpaceIdentifier None = new ServerSpaceIdentifier(string.Empty, string.Empty, LegacyAuthMode.None, null, null);

        private ServerSpaceIdentifier(string serverUrl, string space, LegacyAuthMode legacyAuthMode, string? legacyPassword, string? allowedIncorrectCertificateFingerprint)
        {
            ServerUrl = serverUrl ?? string.Empty;
            Space = space ?? string.Empty;
            LegacyAuthMode = legacyAuthMode;
            LegacyPassword = legacyPassword;
            AllowedIncorrectCertificateFingerprint = string.IsNullOrWhiteSpace(allowedIncorrectCertificateFingerprint) ? null : allowedIncorrectCertificateFingerprint.Trim();
        }

        /// <summary>The server's address as the user gave it, such as https://host:6330.</summary>
        public string ServerUrl { get; }

        public string Space { get; }

        /// <summary>None for a space signed in to with the user's own session.</summary>
        public LegacyAuthMode LegacyAuthMode { get; }

        /// <summary>The space password of a PerSpacePassword identifier; null otherwise.</summary>
        public string? LegacyPassword { get; }

        public string? AllowedIncorrectCertificateFingerprint { get; }

        public bool IsNone => ServerUrl.Length == 0;

        /// <summary>A space reached with the user's persisted session, or anonymously.</summary>
        public static ServerSpaceIdentifier PersistentOrAnonymous(string serverUrl, string space, string? allowedIncorrectCertificateFingerprint)
            => Create(serverUrl, space, LegacyAuthMode.None, null, allowedIncorrectCertificateFingerprint);

        /// <summary>A space without a space password: signed in to anonymously or seamlessly.</summary>
        public static ServerSpaceIdentifier LegacyAnonymousOrSeamless(string serverUrl, string space, string? allowedIncorrectCertificateFingerprint)
            => Create(serverUrl, space, LegacyAuthMode.AnonymousOrSeamless, null, allowedIncorrectCertificateFingerprint);

        /// <summary>A space signed in to with its space password.</summary>
        public static ServerSpaceIdentifier PerSpacePassword(string serverUrl, string space, string password, string? allowedIncorrectCertificateFingerprint)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));

            return Create(serverUrl, space, LegacyAuthMode.PerSpacePassword, password, allowedIncorrectCertificateFingerprint);
        }

        private static ServerSpaceIdentifier Create(string serverUrl, string space, LegacyAuthMode mode, string? password, string? fingerprint)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
                throw new ArgumentException("The server address is not specified.", nameof(serverUrl));
            if (space == null)
                throw new ArgumentNullException(nameof(space));

            return new ServerSpaceIdentifier(serverUrl.Trim(), space, mode, password, fingerprint);
        }

        /// <summary>
        /// The server this space is on, for the sessions and credentials kept per server. An
        /// address without a scheme is taken as http.
        /// </summary>
        public ServerIdentifier GetServerIdentity()
        {
            if (IsNone)
                return ServerIdentifier.None;

            var text = ServerUrl.Contains("://", StringComparison.Ordinal) ? ServerUrl : Uri.UriSchemeHttp + "://" + ServerUrl;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
                throw new FormatException($"The server address '{ServerUrl}' is not valid.");

            return ServerIdentifier.FromHostPortCert(uri.Host, uri.Port, uri.Scheme == Uri.UriSchemeHttps, AllowedIncorrectCertificateFingerprint);
        }

        /// <summary>
        /// One string per server, space and sign-in mode, usable as a key (the password is not part of it).
        /// </summary>
        public string ToCanonicalString()
            => IsNone ? string.Empty : GetServerIdentity().ToCanonicalString() + "/" + Space.ToLowerInvariant() + "/" + LegacyAuthMode;

        public bool Equals(ServerSpaceIdentifier? other)
            => other is not null
               && string.Equals(ToCanonicalString(), other.ToCanonicalString(), StringComparison.Ordinal)
               && string.Equals(LegacyPassword, other.LegacyPassword, StringComparison.Ordinal);

        public override bool Equals(object? obj) => Equals(obj as ServerSpaceIdentifier);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ToCanonicalString());

        public static bool operator ==(ServerSpaceIdentifier? left, ServerSpaceIdentifier? right)
            => left is null ? right is null : left.Equals(right);

        public static bool operator !=(ServerSpaceIdentifier? left, ServerSpaceIdentifier? right) => !(left == right);

        public override string ToString() => IsNone ? "(none)" : ServerUrl + " (" + Space + ")";
    }
}
