namespace Morph.AgentContracts.RPCModels.ProjectServices {
    [PBC]
    public sealed class MorphProjectDetailsDto {
        /// <summary>
        /// Both parameter arrays start empty, so a new instance never holds null for them.
        /// </summary>
        [PM(1)] public MorphParameterDto[] AssignableParameters { get; set; } = Array.Empty<MorphParameterDto>();
        [PM(2)] public MorphParameterDto[] CalculatedParameters { get; set; } = Array.Empty<MorphParameterDto>();
        [PM(3)] public bool AcceptsUploads { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        [PM(4)] public string DefaultNote { get; set; } = string.Empty;
        [PM(5)] public string? FullPath { get; set; }
        [PM(6)] public ProjectSignatureVerificationResultDto ProjectSignatureVerificationResult { get; set; }
        [PM(7)] public ProjectResultTableEvaluationResultDto ResultTable { get; set; }
    }
}
