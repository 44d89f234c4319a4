/*
 * Decides whether the caller may perform a catalog operation in a space. CatalogPermissionCheck
 * captures the context, the requirement and the space resource. Invoke looks up the caller's
 * permission set for the space and branches on the catalog operation tag. Any one of BoardsSee,
 * CatalogReadAssets or CatalogDownloadDatasetFiles grants RetrieveEnvironment, while every other
 * catalog operation needs CatalogReadAssets. Success yields Authorize. A missing permission, or no
 * permissions in the space, yields NotApplicable and never Deny.
 */
using Morph.Server.FSLogic.Authorization.AuthorizationHandlers;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static class CatalogRequirementRules
    {
        [System.Serializable]
        internal sealed class CatalogPermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Its catalogOperationName tag, not an operationName field, selects the rule below.
            /// </summary>
            public CatalogAuthorizationRequirement requirement;
            public SpaceResource resource;
            public AuthorizationHandlerContext context;

            [System.Diagnostics.DebuggerNonUserCode]
            internal CatalogPermissionCheck(AuthorizationHandlerContext context, CatalogAuthorizationRequirement requirement, SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // A null option means no permissions are recorded for the caller in this space.
                Microsoft.FSharp.Core.FSharpOption<SpaceEffectivePermissions> spacePermissionsOption = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);

                if (spacePermissionsOption != null)
                {
                    SpaceEffectivePermissions spacePermissions = spacePermissionsOption.Value;

                    bool hasPermission;
                    switch (requirement.catalogOperationName.Tag)
                    {
                        case CatalogOperationName.Tags.RetrieveEnvironment:
                            // Any one of these permissions is enough. For example, a caller
                            // holding only CatalogDownloadDatasetFiles passes RetrieveEnvironment
                            // but fails every other catalog operation.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee)
                                || spacePermissions.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets)
                                || spacePermissions.effectivePermissions.Contains(SpaceRolePermission.CatalogDownloadDatasetFiles);
                            break;
                        default:
                            // Every catalog operation other than RetrieveEnvironment needs
                            // CatalogReadAssets.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets);
                            break;
                    }

                    if (hasPermission)
                    {
                        return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
                    }
                    return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
                }

                // Having no permissions in the space gives NotApplicable, not a denial.
                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
