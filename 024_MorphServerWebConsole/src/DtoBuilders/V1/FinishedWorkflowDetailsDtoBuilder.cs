/*
 * Builds the detailed view of one finished workflow run from a journal record. It combines the
 * shared event source, initiator and project sub-DTOs with a detailed session section that also
 * carries worker details. It has the same shape as FinishedWorkflowItemDtoBuilder, but uses the
 * detailed session builder and adds worker details.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;
using System;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowDetailsDtoBuilder
    {
        public static FinishedWorkflowDetailsDto ToDto(JournalEventFullRecord fullRecord)
        {
            var runsessionPayload = OptionExt.ValueOrThrowException(fullRecord.RunSessionFinishedEventPayload, "RunSessionFinishedEventPayload is empty");
            var spacename = OptionExt.ValueOrThrowException(fullRecord.SpaceName, "SpaceName is empty");
            // Worker details are optional, and a default section is substituted when they are
            // absent. The run payload and space name above are required instead, and their
            // ValueOrThrowException calls get a message for the empty case.
            var workerDetails = OptionExt.Match(fullRecord.WorkerDetails, x => x, () => new WorkerDetailsSection(Guid.Empty, ""));

            return new FinishedWorkflowDetailsDto()
            {
                Id = fullRecord.EventMetadata.Id.ToString(),
                EventTimestamp = fullRecord.EventMetadata.Timestamp,
                SpaceName = spacename,
                EventSource = EventSourceDtoBuilder.ToDto(fullRecord.SerializedEventSource),
                InitiatorContextDto = InitiatorContextDtoBuilder.ToDto(fullRecord.InitiatorContext),
                EventName = fullRecord.EventMetadata.EventName,
                ProjectDetails = ProjectDetailsInfoDtoBuilder.ToDto(fullRecord.ProjectDetails),
                WorkflowSessionDetailedInfo = WorkflowSessionDetailedInfoDtoBuilder.ToDto(runsessionPayload, workerDetails)
            };
        }
    }
}
