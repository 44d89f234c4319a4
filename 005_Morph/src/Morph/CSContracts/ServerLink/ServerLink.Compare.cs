using System;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// A copy of a link (with a copy of its spaces), and the two comparisons a catalog tab makes to see whether the selected server or space
    /// changed since the tab was opened.
    /// </summary>
    public partial class ServerLink
    {
        public ServerLink Clone()
        {
            var clone = (ServerLink)MemberwiseClone();
            clone.Spaces = Spaces?.Clone();
            return clone;
        }

        /// <summary>
        /// The same server reached the same way: host (without regard to case), port, scheme and the accepted
        /// certificate. Two missing links are equal; a missing and a present one are not.
        /// </summary>
        public static bool AreServerSettingsEqual(ServerLink a, ServerLink b)
        {
            if (a == null || b == null)
                return a == null && b == null;

            return string.Equals(a.Host?.Trim(), b.Host?.Trim(), StringComparison.OrdinalIgnoreCase)
                && a.Port == b.Port
                && a.UseHttps == b.UseHttps
                && a.AllowInvalidSslCertificate == b.AllowInvalidSslCertificate
                && string.Equals(a.CertificateFingerprint, b.CertificateFingerprint, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The same space selected (space names compared as the server matches them, with case).</summary>
        public static bool AreSelectedSpaceNamesEqual(ServerLink a, ServerLink b)
        {
            if (a == null || b == null)
                return a == null && b == null;

            return string.Equals(a.SelectedSpaceName ?? string.Empty, b.SelectedSpaceName ?? string.Empty, StringComparison.Ordinal);
        }
    }
}
