/*
 * Grants super-admins the listed catalog permissions on a space's data catalog. The checks run in
 * order: the space's data catalog feature flag, the permission whitelist, the server catalog
 * accessibility for the space, and only then the super-admin lookup. A failing step returns
 * without Fail, so other catalog handlers can still grant the requirement.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.Auth;

namespace Morph.Server.WebConsole.Authorization
{
    public class AdminUserDataCatalogAuthorizationHandler : AuthorizationHandler<DataCatalogAuthorizationRequirement, CatalogResource>
    {
        private readonly IIsSuperAdminResolvingPiece _superAdminResolvingPiece;
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;

        public AdminUserDataCatalogAuthorizationHandler(IIsSuperAdminResolvingPiece superAdminResolvingPiece, IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece)
        {
            _superAdminResolvingPiece = superAdminResolvingPiece;
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
            DataCatalogAuthorizationRequirement requirement, CatalogResource resource)
        {
            // With the data catalog feature disabled, this handler grants nothing, even to a
            // super-admin.
            if (!resource.Space.SpaceFeatures.DataCatalog.IsEnabled)
            {
                return Task.CompletedTask;
            }
            // Six permissions are accepted; a permission outside this set gets no answer from this
            // handler.
            if (requirement.CatalogPermission != CatalogPermission.Open &&
                requirement.CatalogPermission != CatalogPermission.Update &&
                requirement.CatalogPermission != CatalogPermission.See &&
                requirement.CatalogPermission != CatalogPermission.Read &&
                requirement.CatalogPermission != CatalogPermission.EditDrafts &&
                requirement.CatalogPermission != CatalogPermission.Publish)
            {
                return Task.CompletedTask;
            }
            // Even a super-admin is refused when the server catalog is not accessible for this
            // space.
            if (!_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return Task.CompletedTask;
            }

            // Only a super-admin is granted, and the outcome never depends on the space's access
            // restriction.
            var isAuthorized = _superAdminResolvingPiece.IsSuperAdmin(context.User);
            if (isAuthorized)
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
