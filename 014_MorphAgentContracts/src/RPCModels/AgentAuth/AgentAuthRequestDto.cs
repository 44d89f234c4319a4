using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.AgentAuth;

/// <summary>
/// An agent's one-time bootstrap code, offered in exchange for a session token.
/// </summary>
[ProtoContract]
public class AgentAuthRequestDto
{
    [ProtoMember(1)]
    public Guid AgentId { get; set; }

    [ProtoMember(2)]
    public string? BootstrapCode { get; set; }
}
