/*
 * Builds the task permissions DTO for one job, writing each user permission as its ToString name.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class TaskPermissionsDtoBuilder
    {
        public static Morph.Server.Dto.V1.Tasks.TaskPermissionsDto BuildDto(
            Morph.Server.FSLogic.Models.IServerSpace space,
            Morph.Server.FSLogic.Models.ServerJob serverJob,
            Morph.Server.BusinessLogic.Model.TaskPermission[] userPermissions)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));

            // Permissions keep their input order, and TaskId is taken from the job's ID.
            return new Morph.Server.Dto.V1.Tasks.TaskPermissionsDto
            {
                TaskPermissions = userPermissions.Select(x => x.ToString()).ToArray(),
                TaskId = serverJob.ID
            };
        }
    }
}
