/*
 * Permissions for a user; the only member, admin access, is explicitly zero.
 */
namespace Morph.Server.Dto.V1.UserMe
{
    public enum UserMePermissions
    {
        AdminAccess = 0
    }
}
