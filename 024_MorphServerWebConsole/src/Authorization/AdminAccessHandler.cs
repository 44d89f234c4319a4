/*
 * Grants the admin-access requirement to an authenticated principal that the super-admin check
 * accepts. When the requirement asks for a rescue login, the identity must also come from the
 * internal auth provider. Each failed check returns without calling Succeed or Fail, so the
 * requirement stays unmet unless another handler grants it.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;

namespace Morph.Server.WebConsole.Authorization
{
    public class AdminAccessHandler: AuthorizationHandler<AdminAccessRequirement>
    {
        private readonly IIsSuperAdminResolvingPiece _superAdminResolvingPiece;

        public AdminAccessHandler(IIsSuperAdminResolvingPiece superAdminResolvingPiece)
        {
            _superAdminResolvingPiece = superAdminResolvingPiece;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, AdminAccessRequirement requirement)
        {
            // Anonymous callers stop here, before the super-admin lookup runs.
            if (!context.User.Identity.IsAuthenticated)
            {
                return Task.CompletedTask;
            }

            if (!_superAdminResolvingPiece.IsSuperAdmin(context.User))
            {
                return Task.CompletedTask;
            }

            var requireRescueLogin=requirement.RequireRescueLogin;
            if (requireRescueLogin)
            {
                // An identity that is not an IUserIdentity yields null, which is not Internal, so
                // a rescue-login requirement is then denied.
                var authType=
                    (context.User.Identity as IUserIdentity)?.AuthProviderType;
                if (authType != AuthProviderType.Internal)
                {
                    return Task.CompletedTask;
                }
            }

            context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
