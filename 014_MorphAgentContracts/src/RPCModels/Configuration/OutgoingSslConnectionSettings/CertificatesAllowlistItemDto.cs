/*
 * One allowlist entry pairing a host with a certificate fingerprint; the class is sealed and both
 * members may arrive null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Configuration.OutgoingSslConnectionSettings;

[ProtoContract]
public sealed class CertificatesAllowlistItemDto
{
    public CertificatesAllowlistItemDto() { }

    [ProtoMember(1)]
    public string? Host { get; set; }

    [ProtoMember(2)]
    public string? Fingerprint { get; set; }
}
