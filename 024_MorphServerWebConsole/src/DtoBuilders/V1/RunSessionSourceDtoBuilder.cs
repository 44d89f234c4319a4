/*
 * Turns a run session source type into an event source DTO by serializing it with
 * RunSessionSourceTypeSectionSerializer and copying the detail, source type and item type, the
 * last converted to a nullable string.
 */
using Morph.FSContracts;
using Morph.Server.Dto.V1.Events;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class RunSessionSourceDtoBuilder
{
    public static EventSourceDto ToDto(RunSessionSourceType sessionSourceType)
    {
        var sessionSourceTypeSection = RunSessionSourceTypeSectionSerializer.Serialize(
            sessionSourceType);
        return new EventSourceDto()
        {
            SourceDetail = sessionSourceTypeSection.SourceDetail,
            SourceType = sessionSourceTypeSection.SourceType,
            ItemType = sessionSourceTypeSection.ItemType.AsNullableString()
        };
    }
}
