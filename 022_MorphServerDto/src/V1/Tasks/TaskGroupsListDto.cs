/*
 * Wraps an array of task groups; Values starts null until assigned.
 */
namespace Morph.Server.Dto.V1.Tasks;

public class TaskGroupsListDto
{
    public TaskGroupDto[] Values { get; set; } = null!;
}
