using Microsoft.FSharp.Core;
using Morph.FSContracts.LicensingTypes;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// The licence server a link names, for a licence leased from the server (the desktop LicenseManager and the
    /// launcher AppState build their lease configuration from it): the server address and, where the user accepted
    /// its invalid certificate, that certificate.
    /// </summary>
    public partial class ServerLink
    {
        public static ServerLinkData CreateServerLinkData(ServerLink serverLink)
        {
            return new ServerLinkData(serverLink.ServerUrl,
                serverLink.AllowInvalidSslCertificate && !string.IsNullOrEmpty(serverLink.CertificateFingerprint)
                    ? FSharpOption<string>.Some(serverLink.CertificateFingerprint)
                    : FSharpOption<string>.None);
        }
    }
}
