/*
 * Authorizes operations on a catalog item by combining a per-item rule with a space-wide
 * permission. CatalogItemPermissionCheck captures the item authorization handler, the context, the
 * requirement and the item resource. Invoke fetches the caller's permissions for the item's server
 * space and passes the resource and operation to the handler's evaluateHasPermission. Authorize
 * requires that call to return true and the space permission set to contain CatalogReadAssets. In
 * every other case, including when the caller has no permissions in the space, the result is
 * NotApplicable.
 */
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static class CatalogItemRules
    {
        /// <summary>
        /// Authorizes catalog item operations.
        /// </summary>
        [System.Serializable]
        internal sealed class CatalogItemPermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public AuthorizationHandlerContext context;
            public CatalogItemResource resource;
            /// <summary>
            /// The handler whose evaluateHasPermission supplies the operation-specific part of the
            /// decision.
            /// </summary>
            public Morph.Server.FSLogic.Authorization.AuthorizationHandlers.CatalogItemAuthorizationHandler @this;
            public CatalogItemAuthorizationRequirement requirement;

            internal CatalogItemPermissionCheck(Morph.Server.FSLogic.Authorization.AuthorizationHandlers.CatalogItemAuthorizationHandler @this, AuthorizationHandlerContext context, CatalogItemAuthorizationRequirement requirement, CatalogItemResource resource)
            {
                this.@this = @this;
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // A null option means the caller has no permissions in the item's space.
                Microsoft.FSharp.Core.FSharpOption<SpaceEffectivePermissions> spacePermissionsOption = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);

                if (spacePermissionsOption != null)
                {
                    SpaceEffectivePermissions spacePermissions = spacePermissionsOption.Value;

                    // Because && short-circuits, CatalogReadAssets is tested only after
                    // evaluateHasPermission returns true. Both conditions must hold for Authorize.
                    if (this.@this.evaluateHasPermission(resource, spacePermissions, requirement.operationName) && spacePermissions.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets))
                    {
                        return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
                    }

                    return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
                }

                // There are no permissions for the space, so this check does not authorize.
                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
