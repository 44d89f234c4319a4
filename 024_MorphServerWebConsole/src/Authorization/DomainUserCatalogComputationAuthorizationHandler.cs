/*
 * Grants read, run or view access to a data-catalog computation in a space restricted to
 * PrivateForUsers, but only to a domain user whose Windows identity equals the computation's
 * initiator authentication. The checks form a chain of early returns, each leaving the requirement
 * unmet. The last step compares the caller's proto identity with the computation's
 * InitiatorContext. SpaceUserCatalogComputationAuthorizationHandler covers the same computations
 * when the space is not PrivateForUsers.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Allow domain users to access domain catalog object in private catalogs
    /// </summary>
    public sealed class DomainUserCatalogComputationAuthorizationHandler:SpaceAuthorizationHandlerBase<ComputationAuthorizationRequirement,ComputationResource>
    {
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;

        public DomainUserCatalogComputationAuthorizationHandler(IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece)
        {
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
        }

        internal override Task HandleRequirement(AuthorizationHandlerContext context,
            ComputationAuthorizationRequirement requirement,
            ComputationResource resource)
        {
            // The computation must belong to the space being authorized; otherwise the space's
            // settings say nothing about it.
            if (resource.Computation.SpaceNameNormalized != resource.Space.NameNormalized)
            {
                return Task.CompletedTask;
            }
            if (!_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return Task.CompletedTask;
            }
            // Only data-catalog computations are handled; other computation types are left to
            // other handlers.
            if (resource.Computation.ComputationType != ComputationType.DataCatalog)
            {
                return Task.CompletedTask;
            }
            if (requirement.ComputationItemPermission != ComputationItemPermission.Read &&
                requirement.ComputationItemPermission != ComputationItemPermission.ReadAndRun &&
                requirement.ComputationItemPermission != ComputationItemPermission.View)
            {
                return Task.CompletedTask;
            }
            // Spaces that are not PrivateForUsers are left to the space-user handler, which grants
            // in exactly that case.
            if (resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction!=SpaceAccessRestriction.PrivateForUsers)
            {
                return Task.CompletedTask;
            }
            
            DomainUserIdentity domainUserIdentity;
            // Any principal that is not a domain user stops here, and the out value is not used
            // further.
            if (!IdentityHelper.IsDomainUserIdentity(context.User,out domainUserIdentity))
            {
                 return Task.CompletedTask;
            }

            var hasMatch = false;
            // The 'as' cast gives null when the caller's initiator authentication is not a Windows
            // identity, and hasMatch then stays false.
            var winIdentity =
                IdentityHelper.GetProtoIdentity(context.User).UserProtoContext.InitiatorAuthentication as
                    InitiatorAuthentication.WindowsIdentity;
            // Matching is delegated to InitiatorAuthentication.Equals, so only the user who
            // started the computation passes.
            if (winIdentity != null &&
                resource.Computation.InitiatorContext.InitiatorAuthentication.Equals(winIdentity))
            {
                hasMatch = true;
            }

            if (!hasMatch)
            {
                return Task.CompletedTask;
            }

            context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
