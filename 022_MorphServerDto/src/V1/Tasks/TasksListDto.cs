/*
 * Task list response: short task entries plus task groups, both starting empty.
 */
namespace Morph.Server.Dto.V1.Tasks;

public class TasksListDto
{
    public List<TaskShortDto> Values { get; set; } = [];

    public List<TaskGroupDto> Groups { get; set; } = [];
}
