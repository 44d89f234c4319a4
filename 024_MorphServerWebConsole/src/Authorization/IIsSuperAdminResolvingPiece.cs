/*
 * Decides whether a claims principal counts as super administrator.
 */
using System.Security.Claims;

namespace Morph.Server.WebConsole.Authorization
{
    public interface IIsSuperAdminResolvingPiece
    {
        bool IsSuperAdmin(ClaimsPrincipal user);
    }
}
