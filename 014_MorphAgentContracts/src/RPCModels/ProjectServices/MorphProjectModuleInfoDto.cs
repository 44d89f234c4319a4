/*
 * Describes one module of a project: its name, whether it is the default, and its parameters. Each
 * parameter decodes back to its concrete parameter kind.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
public sealed class MorphProjectModuleInfoDto
{
    [ProtoMember(1)] public string ModuleName { get; set; } = null!;
    [ProtoMember(2)] public bool IsDefault { get; set; }
    [ProtoMember(3)] public MorphParameterDto[] Parameters { get; set; } = Array.Empty<MorphParameterDto>();
}
