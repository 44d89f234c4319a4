using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.AgentAuth;

/// <summary>
/// The session token granted for a bootstrap code, as hexadecimal text.
/// </summary>
[ProtoContract]
public class AgentAuthResponseDto
{
    [ProtoMember(1)]
    public string? SessionToken { get; set; }
}
