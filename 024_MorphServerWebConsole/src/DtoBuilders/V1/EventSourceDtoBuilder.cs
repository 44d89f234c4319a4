/*
 * Copies the type and detail of a serialized event source into an EventSourceDto, without checking
 * the input for null.
 */
using Morph.Server.Dto.V1.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class EventSourceDtoBuilder
    {
        public static EventSourceDto ToDto(SerializedEventSourceSection serializedEventSourceSection)
        {
            return new EventSourceDto
            {
                SourceDetail = serializedEventSourceSection.SourceDetail,
                SourceType = serializedEventSourceSection.SourceType
            };
        }
    }
}
