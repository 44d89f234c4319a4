/*
 * File events a trigger can watch: appearance, deletion or change.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    public enum FileEventDto
    {
        FileAppears = 0,
        FileDeleted = 1,
        FileChanges = 2
    }
}
