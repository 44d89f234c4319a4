/*
 * Grants the six listed data catalog permissions to every caller, when the space has the catalog
 * feature enabled, is not restricted to PrivateForUsers, and its server catalog is accessible. It
 * mirrors DomainUserDataCatalogAuthorizationHandler with the restriction test inverted, so the two
 * never both apply to one space.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Allow users to access space catalog object
    /// </summary>
    public sealed class SpaceUserDataCatalogAuthorizationHandler:SpaceAuthorizationHandlerBase<DataCatalogAuthorizationRequirement,CatalogResource>
    {
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;

        public SpaceUserDataCatalogAuthorizationHandler(IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece)
        {
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
        }

        internal override Task HandleRequirement(AuthorizationHandlerContext context,
            DataCatalogAuthorizationRequirement requirement,
            CatalogResource resource)
        {
            // A disabled data catalog feature ends the check before anything else is evaluated.
            if (!resource.Space.SpaceFeatures.DataCatalog.IsEnabled)
            {
                return Task.CompletedTask;
            }
            // This is the same permission set the domain-user and admin catalog handlers accept.
            if (requirement.CatalogPermission != CatalogPermission.Read &&
                requirement.CatalogPermission != CatalogPermission.Publish &&
                requirement.CatalogPermission != CatalogPermission.Update &&
                requirement.CatalogPermission != CatalogPermission.Open &&
                requirement.CatalogPermission != CatalogPermission.See &&
                requirement.CatalogPermission != CatalogPermission.EditDrafts)
            {
                return Task.CompletedTask;
            }

            // Private spaces are skipped here so that only the domain-user or admin handlers can
            // grant there.
            if (resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction==SpaceAccessRestriction.PrivateForUsers)
            {
                return Task.CompletedTask;
            }
            if (!_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return Task.CompletedTask;
            }

            // The caller's identity is never examined; the space's settings alone decide.
            context.Succeed(requirement);
            return Task.CompletedTask;

        }
        
    }
}
