/*
 * Lets a super-admin read, run or view any computation of a space. The computation must belong to
 * that space, and for data-catalog computations the server catalog must be accessible for the
 * space. This is one of several handlers for ComputationAuthorizationRequirement. It never calls
 * Fail, so other handlers can still grant what this one skips.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    public class AdminAnyComputationAuthorizationRequirementHandler : AuthorizationHandler<ComputationAuthorizationRequirement, ComputationResource>
    {
        private readonly IIsSuperAdminResolvingPiece _superAdminResolvingPiece;
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;

        public AdminAnyComputationAuthorizationRequirementHandler(
            IIsSuperAdminResolvingPiece superAdminResolvingPiece,
            IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece)
        {
            _superAdminResolvingPiece = superAdminResolvingPiece;
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
            ComputationAuthorizationRequirement requirement, ComputationResource resource)
        {
            // Rejects a resource whose computation is stored under a different space than the one
            // being authorized, so rights on one space never reach another space's computation.
            if (resource.Computation.SpaceNameNormalized != resource.Space.NameNormalized)
            {
                return Task.CompletedTask;
            }
            // Only Read, ReadAndRun and View are granted by this handler; any other permission is
            // left to other handlers.
            if (requirement.ComputationItemPermission != ComputationItemPermission.Read &&
                requirement.ComputationItemPermission != ComputationItemPermission.ReadAndRun &&
                requirement.ComputationItemPermission != ComputationItemPermission.View)
            {
                return Task.CompletedTask;
            }
            // Computations of other types skip the catalog accessibility check entirely.
            if (resource.Computation.ComputationType == ComputationType.DataCatalog &&
                !_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return Task.CompletedTask;
            }

            // The user check comes last, after every resource check has passed.
            var isAuthorized = _superAdminResolvingPiece.IsSuperAdmin(context.User);
            if (isAuthorized)
            {
                context.Succeed(requirement);
                return Task.CompletedTask;
            }
            return Task.CompletedTask;
        }
    }
}
