using System;
using System.Collections.Generic;
using System.Linq;

using Morph.CSContracts.Util;

namespace Morph.CSContracts.Network
{
    /// <summary>
    /// Represents the list of all SSL certificates fingerprints that are whitelisted to access a certain host (or all hosts).
    /// </summary>
    /// <remarks>
    /// <para>
    /// <strong>Thread safety: </strong> all instances of this class are thread-safe for read operations but not for read ond write
    /// operations.
    /// </para>
    /// </remarks>
    public class SslCertificatesWhitelist
    {
        private readonly Dictionary<string, HashSet<string>> _whitelist;
        private readonly Dictionary<string, HashSet<string>> _canonizedWhitelist;

        /// <summary>
        /// Creates a <see cref="SslCertificatesWhitelist"/> from an enumeration of whitelisted pairs, where each pair maps a
        /// host (or an empty string for all hosts) to a set (one or more) of SSL certificate fingerprints.
        /// </summary>
        /// <param name="whitelist">The whitelisted pairs.</param>
        public SslCertificatesWhitelist(IEnumerable<(string Host, string FingerprintSha256)> whitelist)
        {
            // The pairs are kept as given for Entries, and a canonized copy, in the same form
            // IsWhitelisted compares against, serves the lookup.
            var pairs = whitelist.ToList();
            this._whitelist = SslCertificatesWhitelist.BuildDictionary(pairs);
            this._canonizedWhitelist = SslCertificatesWhitelist.BuildDictionary(pairs.Select(t => (SslCertificatesWhitelist.CanonizeHost(t.Host), SslCertificatesWhitelist.CanonizeFingerprint(t.FingerprintSha256))));
        }

        /// <summary>
        /// The whitelisted pairs, as the constructor took them (the desktop saves them in its configuration).
        /// </summary>
        public IEnumerable<(string Host, string FingerprintSha256)> Entries
        {
            get { return _whitelist.SelectMany(pair => pair.Value.Select(host => (host, pair.Key))); }
        }

        private static Dictionary<string, HashSet<string>> BuildDictionary(IEnumerable<(string Host, string FingerprintSha256)> source)
        {
            // Indexing by fingerprint makes each check a single lookup. Repeated pairs collapse in
            // the HashSet. A null fingerprint makes ToDictionary throw.
            return source
                .GroupBy(t => t.FingerprintSha256, t => t.Host)
                .ToDictionary(g => g.Key, g => new HashSet<string>(g));
        }

        /// <summary>
        /// Checks whether a certificate fingerprint is whitelisted for a host.
        /// </summary>
        /// <param name="host">The host to be checked.</param>
        /// <param name="certificateFingerprint">The fingerprint to be checked.</param>
        /// <returns>True if the fingerprint is whitelisted; false otherwise.</returns>
        /// <remarks>
        /// <para>
        /// Surrounding whitespaces on the host name are ignored and the host name is case insensitive.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentException">If <paramref name="host"/> or <paramref name="certificateFingerprint"/> are null
        /// or empty.</exception>
        public bool IsWhitelisted(string host, string certificateFingerprint)
        {
            StringUtil.EnsureNonEmptyStringArgument(host, nameof(host));
            StringUtil.EnsureNonEmptyStringArgument(certificateFingerprint, nameof(certificateFingerprint));

            // The fingerprint is canonized before matching a stored key.
            // CanonizeFingerprint gives one consistent form for both storing and querying.
            if (!this._canonizedWhitelist.TryGetValue(SslCertificatesWhitelist.CanonizeFingerprint(certificateFingerprint), out var whitelistedHosts))
            {
                return false;
            }

            // An empty host entry allows the certificate for every host. It is checked before the
            // queried host is canonized.
            if (whitelistedHosts.Contains(string.Empty))
            {
                return true;
            }

            // The queried host is canonized like the stored hosts; for example, " Db01 " becomes
            // "db01".
            var canonizedHost = SslCertificatesWhitelist.CanonizeHost(host);
            return whitelistedHosts.Contains(canonizedHost);
        }

        private static string CanonizeHost(string host)
        {
            return host?
                .Trim()
                .ToLowerInvariant();
        }

        /// <summary>
        /// Canonizes an SSL certificate fingerprint by trimming whitespaces, removing colons and converting to lowercase.
        /// </summary>
        /// <param name="fingerprint">The fingerprint to be canonized.</param>
        /// <returns>The canonized fingerprint.</returns>
        public static string CanonizeFingerprint(string fingerprint)
        {
            // For example, " AB:cd:EF " becomes "abcdef". A null fingerprint throws.
            return fingerprint.Trim().Replace(":", string.Empty).ToLowerInvariant();
        }
    }
}
