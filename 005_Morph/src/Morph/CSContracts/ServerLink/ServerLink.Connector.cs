using Morph.CSContracts.DataConnectors;

namespace Morph.CSContracts.ServerLink
{
    public partial class ServerLink
    {
        /// <summary>
        /// A hub connector for the selected space of this link: its address, the space, and the
        /// accepted certificate fingerprint when the link allows an invalid certificate. The link
        /// holds no space password, so the connector has none.
        /// </summary>
        public MorphServerDataConnector CreateConnector()
        {
            return new MorphServerDataConnector
            {
                ServerUrl = ServerUrl,
                Space = SelectedSpaceName ?? string.Empty,
                AllowedIncorrectCertificateFingerprint = AllowInvalidSslCertificate ? CertificateFingerprint : null
            };
        }
    }
}
