/*
 * Builds the list-row view of one finished workflow run from a journal record. It uses the shared
 * event source, initiator and project sub-DTOs plus a summary session section from
 * WorkflowInfoDtoBuilder. Unlike the details builder, it takes no worker details.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class FinishedWorkflowItemDtoBuilder
    {
        public static FinishedWorkflowItemDto ToDto(JournalEventFullRecord fullRecord)
        {
            // Both the run payload and the space name are required here, and the messages passed
            // to ValueOrThrowException describe the empty case.
            var runsessionPayload = OptionExt.ValueOrThrowException(fullRecord.RunSessionFinishedEventPayload, "RunSessionFinishedEventPayload is empty");
            var spacename = OptionExt.ValueOrThrowException(fullRecord.SpaceName, "SpaceName is empty");

            return new FinishedWorkflowItemDto()
            {
                Id = fullRecord.EventMetadata.Id.ToString(),
                EventName = fullRecord.EventMetadata.EventName,
                EventTimestamp = fullRecord.EventMetadata.Timestamp,
                SpaceName = spacename,
                EventSource = EventSourceDtoBuilder.ToDto(fullRecord.SerializedEventSource),
                InitiatorContextDto = InitiatorContextDtoBuilder.ToDto(fullRecord.InitiatorContext),
                ProjectDetails = ProjectDetailsInfoDtoBuilder.ToDto(fullRecord.ProjectDetails),
                WorkflowSessionInfo = WorkflowInfoDtoBuilder.ToDto(runsessionPayload)
            };
        }
    }
}
