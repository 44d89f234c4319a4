/*
 * Outgoing TLS policy sent to an agent: the permitted protocols, how wrong certificates are
 * treated, and an allowlist of host and fingerprint pairs.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings;

[ProtoContract]
public class OutgoingSslSettingsDto
{
    public OutgoingSslSettingsDto() { }

    /// <summary>
    /// Both arrays start empty, so an instance whose fields were never set holds no entries instead
    /// of null.
    /// </summary>
    [ProtoMember(1)]
    public SecurityProtocolTypeDto[] PermittedProtocols { get; set; } = [];

    [ProtoMember(2)]
    public WrongCertificatesBehaviourDto WrongCertificatesBehaviour { get; set; }

    [ProtoMember(3)]
    public CertificatesAllowlistItemDto[] Allowlist { get; set; } = [];
}
