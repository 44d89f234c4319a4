/*
 * Builds the wire request that starts a run session from the server model, and rebuilds the model
 * from that request. Each nested part is handed to its own DtoBuilder, so this class only wires
 * the results together. Option-typed fields leave as nullable strings and come back as options.
 * Uploaded files sit at the top level of the model but inside Options in the DTO, so the two
 * directions read them from different places. Parameters are mapped one by one, into a List for
 * the DTO and an array for the model.
 */
using System;
using System.Linq;
using Morph.AgentContracts.RPCModels.RunSessions;
using Morph.Engine;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders
{
    public static class RunSessionStartRequestDtoBuilder
    {
        public static RunSessionStartRequestDto ToDto(RunSessionStartRequest model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));
            // Only model itself is null-checked; model.Options and model.Parameters are read
            // directly and must be set. StartupModule is unwrapped through its name field, so the
            // DTO holds just the optional module name as a nullable string. UploadedFiles is read
            // from the model root but written into the options DTO.
            return new RunSessionStartRequestDto
            {
                ComputationId = model.ComputationId,
                ProjectReference = ProjectReferenceDtoBuilder.ToDto(model.ProjectReference),
                Options = new RunSessionOptionsDto
                {
                    DisableProgramsExecution = model.Options.DisableProgramsExecution,
                    TimeLimit = TimeLimitDtoBuilder.ToDto(model.Options.TimeLimit),
                    DiagnosticLogConfiguration = DiagnosticLogConfigurationDtoBuilder.ToDto(model.Options.DiagnosticLogConfiguration),
                    ExpectedResult = RunSessionFinishedResultTypeDtoBuilder.ToDto(model.Options.ExpectedResultType),
                    SpaceName = model.Options.SpaceName,
                    PreviewRowsCap = model.Options.PreviewRowsCap,
                    InitiatorWindowsIdentity = model.Options.InitiatorWindowsIdentity.AsNullableString(),
                    AllowUnsignedProjects = model.Options.AllowUnsignedProjects,
                    RepositoryToken = RepositoryTokenDtoBuilder.ToDto(model.Options.RepositoryToken),
                    StartupModule = model.Options.StartupModule.name.AsNullableString(),
                    InputDatasetTicket = model.Options.InputDatasetTicket.AsNullableString(),
                    InputDataStreamLink = InputDataStreamLinkDtoBuilder.ToDto(model.Options.InputDataStreamLink),
                    InputDataRecords = RunSessionInputDataRecordsSetDtoBuilder.ToDto(model.Options.InputDataRecords),
                    RunSessionResultOutput = RunSessionResultOutputDtoBuilder.ToDto(model.Options.RunSessionResultOutput),
                    InvocatorDetails = InvocatorDetailsDtoBuilder.ToDto(model.Options.InvocatorDetails),
                    UploadedFiles = UploadFilesDescriptorDtoBuilder.ToDto(model.UploadedFiles)
                },
                Parameters = model.Parameters.Select(AssignedParameterDtoBuilder.ToDto).ToList()
            };
        }

        public static RunSessionStartRequest ToModel(RunSessionStartRequestDto dto)
        {
            if (dto == null) throw new ArgumentNullException(nameof(dto));
            // The options are rebuilt through the RunSessionOptions constructor with named
            // arguments, so the order of the arguments does not matter. The startup module name is
            // re-wrapped in an option and then in StartupModule, which mirrors the unwrapping done
            // in ToDto.
            var options = new RunSessionOptions(
                spaceName: dto.Options.SpaceName,
                disableProgramsExecution: dto.Options.DisableProgramsExecution,
                timeLimit: TimeLimitDtoBuilder.ToModel(dto.Options.TimeLimit),
                diagnosticLogConfiguration: DiagnosticLogConfigurationDtoBuilder.ToModel(dto.Options.DiagnosticLogConfiguration),
                initiatorWindowsIdentity: dto.Options.InitiatorWindowsIdentity.SomeIfNotNull(),
                expectedResultType: RunSessionFinishedResultTypeDtoBuilder.ToModel(dto.Options.ExpectedResult),
                repositoryToken: RepositoryTokenDtoBuilder.ToModel(dto.Options.RepositoryToken),
                allowUnsignedProjects: dto.Options.AllowUnsignedProjects,
                startupModule: StartupModule.NewStartupModule(dto.Options.StartupModule.SomeIfNotNull()),
                inputDatasetTicket: dto.Options.InputDatasetTicket.SomeIfNotNull(),
                inputDataStreamLink: InputDataStreamLinkDtoBuilder.ToModel(dto.Options.InputDataStreamLink),
                inputDataRecords: RunSessionInputDataRecordsSetDtoBuilder.ToModel(dto.Options.InputDataRecords),
                runSessionResultOutput: RunSessionResultOutputDtoBuilder.ToModel(dto.Options.RunSessionResultOutput),
                invocatorDetails: InvocatorDetailsDtoBuilder.ToModel(dto.Options.InvocatorDetails)
                )
                {
                    // PreviewRowsCap is not a constructor argument, so it is set in the object
                    // initializer. If this line is dropped, the cap silently takes the model's
                    // default instead of the requested value.
                    PreviewRowsCap = dto.Options.PreviewRowsCap,
                };
            // The constructor arguments are positional, in this order: project reference,
            // parameter array, upload context, options, computation id. Uploads are taken from
            // dto.Options, which mirrors where ToDto placed them.
            return new RunSessionStartRequest(ProjectReferenceDtoBuilder.ToModel(dto.ProjectReference),
                dto.Parameters.Select(AssignedParameterDtoBuilder.ToModel).ToArray(),
                ToUploadModel(dto.Options.UploadedFiles),
                options, dto.ComputationId);
        }

        /// <summary>
        /// Rebuilds the upload context, never returning null. A missing DTO gives
        /// UploadRunSessionContext.Empty. Null Slots give a context over an empty array. For
        /// example, Slots holding two descriptors gives a context with two descriptors, and Slots
        /// null gives one with zero.
        /// </summary>
        private static UploadRunSessionContext ToUploadModel(UploadRunSessionContextDto dto)
        {
            if (dto == null)
            {
                return UploadRunSessionContext.Empty;
            }
            return new UploadRunSessionContext((dto.Slots?.Select(UploadFilesDescriptorDtoBuilder.ToModel).ToArray()) ?? Array.Empty<UploadFilesDescriptor>());
        }
    }
}
