/*
 * Grants read, run or view access to any data-catalog computation of a space, as long as the space
 * is not PrivateForUsers and the server catalog is accessible for it. It mirrors
 * DomainUserCatalogComputationAuthorizationHandler with the restriction test inverted, so for a
 * given space at most one of the two can grant.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Allow users to access space catalog object
    /// </summary>
    public sealed class SpaceUserCatalogComputationAuthorizationHandler:SpaceAuthorizationHandlerBase<ComputationAuthorizationRequirement,ComputationResource>
    {
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;

        public SpaceUserCatalogComputationAuthorizationHandler(IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece)
        {
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
        }

        internal override Task HandleRequirement(AuthorizationHandlerContext context,
            ComputationAuthorizationRequirement requirement,
            ComputationResource resource)
        {
            // The computation must be stored under the space being authorized.
            if (resource.Computation.SpaceNameNormalized != resource.Space.NameNormalized)
            {
                return Task.CompletedTask;
            }
            if (!_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return Task.CompletedTask;
            }
            // Only data-catalog computations qualify; task computations go through
            // TaskComputationAuthorizationHandler.
            if (resource.Computation.ComputationType != ComputationType.DataCatalog)
            {
                return Task.CompletedTask;
            }
            // Any permission other than Read, ReadAndRun or View gets no grant here.
            if (requirement.ComputationItemPermission != ComputationItemPermission.Read &&
                requirement.ComputationItemPermission != ComputationItemPermission.ReadAndRun &&
                requirement.ComputationItemPermission != ComputationItemPermission.View)
            {
                return Task.CompletedTask;
            }
            // In PrivateForUsers spaces the domain-user handler decides instead, by matching the
            // computation's initiator.
            if (resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction==SpaceAccessRestriction.PrivateForUsers)
            {
                return Task.CompletedTask;
            }

            // Nothing in this method reads context.User, so any caller reaching this point is
            // granted.
            context.Succeed(requirement);
            return Task.CompletedTask;

        }
        
    }
}
