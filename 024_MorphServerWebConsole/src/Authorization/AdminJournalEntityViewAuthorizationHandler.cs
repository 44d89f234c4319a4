/*
 * Grants the journal-entity view requirement to any user the super-admin check accepts, whatever
 * the journal entry is.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace Morph.Server.WebConsole.Authorization
{
    public class AdminJournalEntityViewAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        private readonly IIsSuperAdminResolvingPiece _superAdminResolvingPiece;

        public AdminJournalEntityViewAuthorizationHandler(
            IIsSuperAdminResolvingPiece superAdminResolvingPiece)
        {
            _superAdminResolvingPiece = superAdminResolvingPiece;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, JournalEntityViewAuthorizationRequirement requirement,
            JournalEntityResource resource)
        {
            var isSuperAdmin = _superAdminResolvingPiece.IsSuperAdmin(context.User);

            if (isSuperAdmin)
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }

            // Non-admins get no Fail call, so other handlers of the same requirement, such as the
            // computation journal handlers, can still grant access.
            return Task.CompletedTask;
        }
    }
}
