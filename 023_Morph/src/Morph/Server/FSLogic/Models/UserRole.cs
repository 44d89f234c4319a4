/*
 * User roles, where None is the zero default value.
 */
namespace Morph.Server.FSLogic.Models
{
    public enum UserRole
    {
        None = 0,
        Admin = 1,
        SpaceAccess = 2,
    }
}
