/*
 * Pairs a space name with an array of task group DTOs.
 */
using Morph.Server.Dto.V1.Tasks;

namespace Morph.Server.Dto.SignalR.Notifications
{
    public sealed class TaskGroupsChangedNotification
    {
        public string SpaceName { get; set; }
        public TaskGroupDto[] TaskGroups { get; set; }
    }
}
