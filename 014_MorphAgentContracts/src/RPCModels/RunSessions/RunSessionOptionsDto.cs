/*
 * Collects the options a run session starts with into one protobuf contract: execution and signing
 * flags, optional time limit and logging settings, names of the space, identity and startup
 * module, and input given as inline records, a stream link, uploaded files or a dataset ticket.
 * Members left null are simply absent from the message.
 */
using ProtoBuf;

namespace Morph.AgentContracts.RPCModels.RunSessions {
    [ProtoContract]
    public class RunSessionOptionsDto {
        [ProtoMember(1)]
        public bool DisableProgramsExecution { get; set; }

        [ProtoMember(2)]
        public RunSessionTimeLimitDto? TimeLimit { get; set; }

        [ProtoMember(3)]
        public DiagnosticLogConfigurationDto? DiagnosticLogConfiguration { get; set; }
        [ProtoMember(4)]
        public string? SpaceName { get; set; }
        [ProtoMember(5)]
        public string? InitiatorWindowsIdentity { get; set; }
        [ProtoMember(6)]
        public string? StartupModule { get; set; }
        [ProtoMember(7)]
        public bool AllowUnsignedProjects { get; set; }
        [ProtoMember(8)]
        public RunSessionExpectedResultDto? ExpectedResult { get; set; }
        [ProtoMember(9)]
        public RepositoryTokenDto? RepositoryToken { get; set; }
        [ProtoMember(10)]
        public RunSessionResultOutputDto? RunSessionResultOutput { get; set; }
        /// <summary>
        /// Starts as an empty array, so readers need no null check when no records are supplied.
        /// </summary>
        [ProtoMember(11)]
        public RecordItemDto[] InputDataRecords { get; set; } = Array.Empty<RecordItemDto>();
        [ProtoMember(12)]
        public InputDataStreamLinkDto? InputDataStreamLink { get; set; }
        [ProtoMember(13)]
        public InvocatorDetailsDto? InvocatorDetails { get; set; }
        [ProtoMember(14)]
        public UploadRunSessionContextDto? UploadedFiles { get; set; }
        [ProtoMember(15)]
        public string? InputDatasetTicket { get; set; }
        /// <summary>
        /// Nullable, so having no cap stays distinct from a cap of zero.
        /// </summary>
        [ProtoMember(16)]
        public int? PreviewRowsCap { get; set; }
    }
}
