/*
 * Answers a documentation request with the generated file's path and the time the documentation
 * was last updated.
 */
using ProtoBuf;
using System;

namespace Morph.AgentContracts.RPCModels.ProjectServices;

[ProtoContract]
public sealed class MorphGenerateDocumentationResponseDto
{
    [ProtoMember(1)]
    public string DocumentationFilePath { get; set; } = null!;

    [ProtoMember(2)]
    public DateTime DocLastUpdated { get; set; }
}
