/*
 * Asks for a repository's connector list. The token starts as a new instance rather than null.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.Repository;

[ProtoContract]
public sealed class GetRepositoryConnectorsListRequestDto
{
    [ProtoMember(1)] public RepositoryTokenDto RepositoryToken { get; set; } = new();
}
