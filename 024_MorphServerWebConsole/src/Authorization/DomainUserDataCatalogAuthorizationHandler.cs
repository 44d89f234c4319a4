/*
 * Grants data catalog permissions in PrivateForUsers spaces to domain users, first by license and
 * then by regular permission. After the feature, permission, restriction and accessibility checks,
 * the requested permission is mapped to the user licenses that can cover it. The user's domain
 * name is then checked against the tokenized licenses. Without such a license, the space's
 * regular-user permission for the catalog entity type decides. Unlike the synchronous handlers,
 * this one awaits two services; it never calls Fail.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Allow domain users to access domain catalog object in private catalogs
    /// </summary>
    public sealed class DomainUserDataCatalogAuthorizationHandler:SpaceAuthorizationHandlerBase<DataCatalogAuthorizationRequirement,CatalogResource>
    {
        private readonly IIsServerCatalogAccessiblePiece _isServerCatalogAccessiblePiece;
        private readonly ITokenizedUserLicensesService _tokenizedUserLicensesService;
        private readonly IRegularUserPermissionResolvingPiece _regularUserPermissionResolvingPiece;
        private readonly IIsSuperAdminResolvingPiece _adminResolvingPiece;

        public DomainUserDataCatalogAuthorizationHandler(IIsServerCatalogAccessiblePiece isServerCatalogAccessiblePiece, ITokenizedUserLicensesService tokenizedUserLicensesService, IRegularUserPermissionResolvingPiece regularUserPermissionResolvingPiece, IIsSuperAdminResolvingPiece adminResolvingPiece)
        {
            _isServerCatalogAccessiblePiece = isServerCatalogAccessiblePiece;
            _tokenizedUserLicensesService = tokenizedUserLicensesService;
            _regularUserPermissionResolvingPiece = regularUserPermissionResolvingPiece;
            _adminResolvingPiece = adminResolvingPiece;
        }

        internal override  async Task HandleRequirement(AuthorizationHandlerContext context,
            DataCatalogAuthorizationRequirement requirement,
            CatalogResource resource)
        {
            // With the data catalog feature disabled, the method returns before any service is
            // called.
            if (!resource.Space.SpaceFeatures.DataCatalog.IsEnabled)
            {
                return;
            }
            // Accepts the same six permissions as the admin and space-user catalog handlers.
            if (requirement.CatalogPermission != CatalogPermission.Read &&
                requirement.CatalogPermission != CatalogPermission.Publish &&
                requirement.CatalogPermission != CatalogPermission.Update &&
                requirement.CatalogPermission != CatalogPermission.Open &&
                requirement.CatalogPermission != CatalogPermission.See &&
                requirement.CatalogPermission != CatalogPermission.EditDrafts)
            {
                return;
            }
            // Spaces that are not PrivateForUsers are handled by
            // SpaceUserDataCatalogAuthorizationHandler instead, which grants only when this
            // restriction is absent.
            if (resource.Space.SpaceSecurity.SpaceAuthentication.AccessRestriction!=SpaceAccessRestriction.PrivateForUsers)
            {
                return;
            }
            // The accessibility check runs before the license lookup, so an inaccessible catalog
            // never reaches the license service.
            if (!_isServerCatalogAccessiblePiece.Evaluate(resource.Space))
            {
                return;
            }

            DomainUserIdentity domainUserIdentity;
            // A principal that is not a domain user skips the whole block, and the method ends
            // without a grant.
            if (IdentityHelper.IsDomainUserIdentity(context.User, out domainUserIdentity))
            {
                // CatalogPermissionLicensesMap turns the requested permission into the user
                // licenses that can satisfy it; the next call asks whether the user's domain name
                // holds an applicable one.
                var catalogLicenses =
                CatalogPermissionLicensesMap.GetApplicableUserLicenses(requirement.CatalogPermission);
                // CancellationToken.None means this lookup is not cancelled when the request is
                // aborted.
                var hasLicense=await
                    _tokenizedUserLicensesService.HasApplicableLicenseAsync(
                        domainUserIdentity.UserDomainName, catalogLicenses,
                        System.Threading.CancellationToken.None);
                if (hasLicense)
                {
                    context.Succeed(requirement);
                }
                else
                {
                    // Fallback when no license applies: the space's regular-user permission for
                    // this permission and catalog entity type can still grant the requirement.
                    var hasPermission =
                        await _regularUserPermissionResolvingPiece.HasPermissionAsync(resource.Space,
                            requirement.CatalogPermission, resource.CatalogEntityType);
                    if (hasPermission)
                    {
                        context.Succeed(requirement);
                    }
                }
            }
        }
    }
}
