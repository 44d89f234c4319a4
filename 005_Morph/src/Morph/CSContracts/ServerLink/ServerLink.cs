using System;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// A server the desktop is linked to: host, port and scheme, a label of the user's, the spaces
    /// bound on it (with their space passwords) and the one selected, and an invalid certificate
    /// the user chose to accept. Written here with the members the drivers and the link dialogs
    /// use (the file manager's server location, the server connections, the space lists); a new
    /// link is empty and not configured.
    /// </summary>
    public partial class ServerLink
    {
        public string Host { get; set; } = string.Empty;

        public int Port { get; set; }

        public bool UseHttps { get; set; }

        public string SelectedSpaceName { get; set; } = string.Empty;

        /// <summary>The user's name for the link, shown instead of the host and port where it is given.</summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// The spaces bound on this server (the link dialog sets them, the space pickers list them); empty on a
        /// new link.
        /// </summary>
        public ServerSpaceCollection Spaces { get; set; } = new ServerSpaceCollection();

        public bool AllowInvalidSslCertificate { get; set; }

        public string CertificateFingerprint { get; set; }

        /// <summary>
        /// The host and port as host:port, the key under which the launcher configuration names a link and which
        /// ServerLinkCollection.Find takes.
        /// </summary>
        public string HostAndPort => Host + ":" + Port;

        /// <summary>A link is usable once it names a host and a valid port.</summary>
        public bool IsConfigured => !string.IsNullOrWhiteSpace(Host) && Port > 0 && Port <= 65535;

        /// <summary>The server's address, such as https://host:6330; null for a link that is not configured.</summary>
        public string ServerUrl => IsConfigured ? GetServerUrl(Host, Port, UseHttps) : null;

        /// <summary>
        /// What the link reaches, for status bars and tooltips: the selected space and the server's address.
        /// </summary>
        public string Description => $"Space {SelectedSpaceName} on {ServerUrl ?? Host}";

        /// <summary>The address of the server at a host and port, such as https://host:6330.</summary>
        public static string GetServerUrl(string host, int port, bool useHttps)
        {
            return new UriBuilder(useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, host.Trim(), port).Uri.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>
        /// The selected space on this server, reached with the user's own session; None for a link
        /// that is not configured.
        /// </summary>
        public ServerSpaceIdentifier GetSpaceId()
        {
            if (!IsConfigured)
                return ServerSpaceIdentifier.None;

            return ServerSpaceIdentifier.PersistentOrAnonymous(
                ServerUrl,
                SelectedSpaceName ?? string.Empty,
                AllowInvalidSslCertificate ? CertificateFingerprint : null);
        }
    }
}
