/*
 * Decides whether the caller may perform a querybook operation in a space.
 * QuerybookPermissionCheck captures the context, the requirement and the resource. Invoke fetches
 * the caller's permission set for the space and picks one required permission by operation tag.
 * ModifyQuerybook needs QuerybooksModify, ModifyAndSaveQuerybook needs QuerybooksModifyAndSave,
 * and any other operation needs QuerybooksOpenAndRunQueries. Holding that permission yields
 * Authorize; lacking it, or having no permissions in the space, yields NotApplicable.
 */
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static partial class QuerybookRequirementRules
    {
        [System.Serializable]
        internal sealed class QuerybookPermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public QuerybookAuthorizationRequirement requirement;
            public SpaceResource resource;
            public AuthorizationHandlerContext context;

            [System.Diagnostics.DebuggerNonUserCode]
            internal QuerybookPermissionCheck(AuthorizationHandlerContext context, QuerybookAuthorizationRequirement requirement, SpaceResource resource)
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
                    switch (requirement.operationName.Tag)
                    {
                        case QuerybookOperationName.Tags.ModifyQuerybook:
                            // Each case tests exactly one permission, and none implies another
                            // here. For example, a caller holding only QuerybooksModifyAndSave
                            // gets NotApplicable for ModifyQuerybook and for the default
                            // operations.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.QuerybooksModify);
                            break;
                        case QuerybookOperationName.Tags.ModifyAndSaveQuerybook:
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.QuerybooksModifyAndSave);
                            break;
                        default:
                            // Every querybook operation other than the two modify variants needs
                            // QuerybooksOpenAndRunQueries.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.QuerybooksOpenAndRunQueries);
                            break;
                    }

                    if (hasPermission)
                    {
                        return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
                    }
                    return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
                }

                // Having no permissions in the space gives NotApplicable rather than a denial.
                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
