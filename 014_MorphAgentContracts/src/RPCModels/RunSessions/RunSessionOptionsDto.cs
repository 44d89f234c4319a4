namespace Morph.AgentContracts.RPCModels.RunSessions {
    [PBC]
    public class RunSessionOptionsDto {
        /// <summary>
        /// Defaults to false on a new instance, as AllowUnsignedProjects does.
        /// </summary>
        [PM(1)]
        public bool DisableProgramsExecution { get; set; }

        [PM(2)]
        public RunSessionTimeLimitDto? TimeLimit { get; set; }

        [PM(3)]
        public DiagnosticLogConfigurationDto? DiagnosticLogConfiguration { get; set; }
        [PM(4)]
        public string? SpaceName { get; set; }
        [PM(5)]
        public string? InitiatorWindowsIdentity { get; set; }
        [PM(6)]
        public string? StartupModule { get; set; }
        [PM(7)]
        public bool AllowUnsignedProjects { get; set; }
        [PM(8)]
        public RunSessionExpectedResultDto? ExpectedResult { get; set; }
        [PM(9)]
        public RepositoryTokenDto? RepositoryToken { get; set; }
        [PM(10)]
        public RunSessionResultOutputDto? RunSessionResultOutput { get; set; }
        [PM(11)]
        public RecordItemDto[] InputDataRecords { get; set; } = Array.Empty<RecordItemDto>();
        [PM(12)]
        public InputDataStreamLinkDto? InputDataStreamLink { get; set; }
        [PM(13)]
        public InvocatorDetailsDto? InvocatorDetails { get; set; }
        [PM(14)]
        public UploadRunSessionContextDto? UploadedFiles { get; set; }
        [PM(15)]
        public string? InputDatasetTicket { get; set; }
        /// <summary>
        /// Nullable, so an unset cap stays distinct from a cap of zero.
        /// </summary>
        [PM(16)]
        public int? PreviewRowsCap { get; set; }
    }
}
