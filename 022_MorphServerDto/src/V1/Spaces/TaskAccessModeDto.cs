/*
 * Task access levels, from Disabled through locking a task or a project to full access.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public enum TaskAccessModeDto
    {
        Disabled = 0,
        LockTask = 1,
        LockProject = 2,
        FullAccess = 3
    }
}
