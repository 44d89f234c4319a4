/*
 * Carries a request for one project's details: the project's path, the module to start from, and a
 * filter choosing which parameters to include.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
public sealed class GetProjectDetailsRequestDto
{
    [ProtoMember(1)] public string ProjectPath { get; set; } = null!;
    [ProtoMember(2)] public string StartupModule { get; set; } = null!;
    [ProtoMember(3)] public ParameterFilterDto ParameterFilter { get; set; } = null!;
}
