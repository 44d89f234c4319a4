/*
 * Pairs a task id with its permission names, empty by default.
 */
namespace Morph.Server.Dto.V1.Tasks;

public class TaskPermissionsDto
{
    public Guid TaskId { get; set; }
    public string[] TaskPermissions { get; set; } = [];
}
