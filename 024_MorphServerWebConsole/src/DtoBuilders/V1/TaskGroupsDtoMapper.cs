/*
 * Maps a space's task group names to a list DTO whose Values holds one group DTO per name in
 * source order. A null argument throws ArgumentNullException, and ToItemDto performs the per-name
 * conversion and is public.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class TaskGroupsDtoMapper
    {
        public static TaskGroupsListDto ToDto(SpaceTaskGroups spaceTaskGroups)
        {
            if (spaceTaskGroups == null) throw new ArgumentNullException(nameof(spaceTaskGroups));

            return new TaskGroupsListDto { Values = spaceTaskGroups.Groups.Select(ToItemDto).ToArray() };
        }

        public static TaskGroupDto ToItemDto(JobGroupName groupName)
        {
            return new TaskGroupDto { Group = groupName.name };
        }
    }
}
