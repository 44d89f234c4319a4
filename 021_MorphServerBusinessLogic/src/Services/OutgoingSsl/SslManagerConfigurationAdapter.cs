/*
 * Translates stored outgoing SSL settings into an SSL manager configuration: protocol flags, how
 * invalid certificates are handled, and a host/fingerprint allowlist that is filled only in
 * allowlist mode.
 */
using Morph.CSContracts;
using Morph.CSContracts.Network;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public class SslManagerConfigurationAdapter : ISslManagerConfigurationAdapter
{
    /// <summary>
    /// AdaptProtocols is evaluated first, so null settings raise ArgumentNullException before
    /// WrongCertificatesBehaviour is dereferenced.
    /// </summary>
    public SslManagerConfiguration AdaptFrom(OutgoingSslSettings sslSettings) => new(
        AdaptProtocols(sslSettings),
        AdaptBehaviour(sslSettings.WrongCertificatesBehaviour),
        AdaptAllowlist(sslSettings.WrongCertificatesBehaviour, sslSettings.Allowlist)
    );

    /// <summary>
    /// Returns null rather than an empty sequence unless the behaviour is allowlist-only; Select is
    /// deferred, so the pairs are built when the consumer enumerates them.
    /// </summary>
    private IEnumerable<(string Host, string Fingerprint)> AdaptAllowlist(
        WrongCertificatesBehaviour wrongCertificatesBehaviour,
        CertificatesAllowlistItem[] sslSettingsAllowlist) =>
        wrongCertificatesBehaviour.IsPermitAllowlistOnly
            ? sslSettingsAllowlist.Select(x => (x.Host, x.Fingerprint))
            : null;

    /// <summary>
    /// The first flag that is set wins; a behaviour with none of the three flags throws
    /// NotSupportedException.
    /// </summary>
    private InvalidSslCertificateHandling AdaptBehaviour(
        WrongCertificatesBehaviour wrongCertificatesBehaviour) =>
        wrongCertificatesBehaviour switch
        {
            { IsForbid: true } => InvalidSslCertificateHandling.Forbid,
            { IsPermitAll: true } => InvalidSslCertificateHandling.PermitAll,
            { IsPermitAllowlistOnly: true } => InvalidSslCertificateHandling.PermitWhitelisted,
            _ => throw new NotSupportedException(),
        };

    /// <summary>
    /// Only TLS 1.1, SSL 3.0 and TLS 1.0 are mapped, each taken from HasProtocol on the settings.
    /// </summary>
    public SslProtocolsConfiguration AdaptProtocols(OutgoingSslSettings settings)
    {
        if (settings == null) throw new ArgumentNullException(nameof(settings));

        return new SslProtocolsConfiguration
        {
            AllowTls11 = settings.HasProtocol(SecurityProtocolType.Tls11),
            AllowSsl30 = settings.HasProtocol(SecurityProtocolType.Ssl30),
            AllowTls10 = settings.HasProtocol(SecurityProtocolType.Tls10),
        };
    }
}
