/*
 * Decides whether a principal counts as a super admin. The user must be authenticated and in the
 * Admin role. In addition, either the current HTTP request must be local or the current settings
 * must allow remote admin access.
 */
using System.Security.Claims;
using Morph.Server.WebConsole.Extensions;
using Microsoft.AspNetCore.Http;
using Morph.Server.BusinessLogic.Interfaces;

namespace Morph.Server.WebConsole.Authorization
{
    public class IsSuperAdminResolvingPiece : IIsSuperAdminResolvingPiece
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISettingsManager _settingsManager;

        public IsSuperAdminResolvingPiece(IHttpContextAccessor httpContextAccessor,
            ISettingsManager settingsManager)
        {
            _httpContextAccessor = httpContextAccessor;
            _settingsManager = settingsManager;
        }

        public bool IsSuperAdmin(ClaimsPrincipal user)
        {
            // A null principal or null identity yields false instead of throwing.
            var isAdmin = user != null && user.Identity != null && user.Identity.IsAuthenticated && user.IsInRole("Admin");

            if (isAdmin)
            {
                // The local check runs first, so the remote-access setting only matters for
                // requests that are not local. This line needs a current HttpContext from the
                // accessor.
                if (_httpContextAccessor.HttpContext.IsLocal() || _settingsManager.CurrentSettings.IsAdminRemoteAccessEnabled)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
