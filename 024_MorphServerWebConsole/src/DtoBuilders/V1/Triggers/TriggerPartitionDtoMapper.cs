/*
 * Projects trigger partition items to id/name DTOs, and wraps a partitions response as an
 * array-backed list DTO by mapping each item with ToDto.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models.Triggers;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1.Triggers
{
    public static class TriggerPartitionDtoMapper
    {
        public static TriggerPartitionDto ToDto(PartitionItem item)
            => new TriggerPartitionDto()
            {
                Id = item.Id,
                Name = item.Name
            };

        public static TriggerPartitionsListDto ToListDto(PartitionsListResponse result)
            => new TriggerPartitionsListDto()
            {
                Values = result.Items.Select(ToDto).ToArray()
            };
    }
}
