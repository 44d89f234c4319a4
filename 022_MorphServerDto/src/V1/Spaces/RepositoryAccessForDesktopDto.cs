/*
 * Levels of desktop access to a Repository: disabled, read-only or full.
 */
namespace Morph.Server.Dto.V1.Spaces
{
    public enum RepositoryAccessForDesktopDto
    {
        Disabled = 0,
        ReadOnly = 1,
        FullAccess = 2
    }
}
