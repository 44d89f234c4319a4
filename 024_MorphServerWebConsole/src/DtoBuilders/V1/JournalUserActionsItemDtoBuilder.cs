/*
 * Builds the journal row for a user action from a full record, reusing the shared event source,
 * initiator and project builders. The space name is optional here and is passed through
 * AsNullableString, whereas the finished-workflow builders require it. No run payload is read.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Models;
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class JournalUserActionsItemDtoBuilder
    {
        public static JournalUserActionItemDto ToDto(JournalEventFullRecord fullRecord)
        {
            return new JournalUserActionItemDto()
            {
                Id = fullRecord.EventMetadata.Id.ToString(),
                EventName = fullRecord.EventMetadata.EventName,
                EventTimestamp = fullRecord.EventMetadata.Timestamp,
                SpaceName = OptionExt.AsNullableString(fullRecord.SpaceName),
                EventSource = EventSourceDtoBuilder.ToDto(fullRecord.SerializedEventSource),
                InitiatorContextDto = InitiatorContextDtoBuilder.ToDto(fullRecord.InitiatorContext),
                ProjectDetails = ProjectDetailsInfoDtoBuilder.ToDto(fullRecord.ProjectDetails),
            };
        }
    }
}
