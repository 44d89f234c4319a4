/*
 * Pairs a repository token with a project path as the request for generating that project's
 * documentation.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract] 
public sealed class MorphGenerateDocumentationRequestDto
{
    [ProtoMember(1)]
    public RepositoryTokenDto RepositoryToken { get; set; } = null!;

    [ProtoMember(2)]
    public string ProjectPath { get; set; } = null!;
}
