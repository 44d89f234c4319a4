/*
 * Protobuf contract describing a project's parameters, upload flag, default note, optional path,
 * signature check result and result table; each tag number fixes a member's wire identity, so it
 * must stay unchanged.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.ProjectServices {
    [ProtoContract]
    public sealed class MorphProjectDetailsDto {
        /// <summary>
        /// Both parameter arrays start empty, not null, so a freshly built object needs no null
        /// check.
        /// </summary>
        [ProtoMember(1)] public MorphParameterDto[] AssignableParameters { get; set; } = Array.Empty<MorphParameterDto>();
        [ProtoMember(2)] public MorphParameterDto[] CalculatedParameters { get; set; } = Array.Empty<MorphParameterDto>();
        [ProtoMember(3)] public bool AcceptsUploads { get; set; }
        [ProtoMember(4)] public string DefaultNote { get; set; } = string.Empty;
        [ProtoMember(5)] public string? FullPath { get; set; }
        [ProtoMember(6)] public ProjectSignatureVerificationResultDto ProjectSignatureVerificationResult { get; set; }
        [ProtoMember(7)] public ProjectResultTableEvaluationResultDto ResultTable { get; set; }
    }
}
