/*
 * Holds a task's requested enabled flag, which may itself be null.
 */
namespace Morph.Server.Dto.V1.Tasks;

public class TaskChangeModeRequestDto
{
    public bool? TaskEnabled { get; set; }
}
