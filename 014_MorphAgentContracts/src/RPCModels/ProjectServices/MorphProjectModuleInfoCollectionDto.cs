/*
 * Returns a project's modules together with a default note and the result of verifying the
 * project's signature.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
public sealed class MorphProjectModuleInfoCollectionDto
{
    [ProtoMember(1)] public MorphProjectModuleInfoDto[] Modules { get; set; } = Array.Empty<MorphProjectModuleInfoDto>();

    /// <summary>
    /// Declared before DefaultNote but carries tag 3 while DefaultNote carries 2. Only the tag
    /// numbers matter on the wire, so this order is harmless and the tags must stay as they are.
    /// </summary>
    [ProtoMember(3)]
    public ProjectSignatureVerificationResultDto ProjectSignatureVerificationResult { get; set; } = null!;

    [ProtoMember(2)] public string DefaultNote { get; set; } = string.Empty;
}
