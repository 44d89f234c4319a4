/*
 * Names a project by its path, as the only input for listing that project's modules.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract] 
public sealed class GetProjectModulesRequestDto
{
    [ProtoMember(1)] public string ProjectPath { get; set; } = null!;
}
