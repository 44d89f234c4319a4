/*
 * Turns a space's task group names into a flat array of group DTOs, one per group in source order,
 * and rejects a null argument with ArgumentNullException.
 */
using System;
using System.Linq;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class TaskGroupsDtoBuilder
    {
        public static TaskGroupDto[] ToDto(SpaceTaskGroups spaceTaskGroups)
        {
            if (spaceTaskGroups == null) throw new ArgumentNullException(nameof(spaceTaskGroups));

            return spaceTaskGroups.Groups.Select(x => new TaskGroupDto { Group = x.name }).ToArray();
        }
    }
}
