/*
 * Decides whether the caller's permissions in a space allow a board operation.
 * BoardPermissionCheck captures the handler context, the board requirement and the space resource.
 * Its Invoke runs as an F# function of unit and looks up the caller's permission set for that
 * space. Create, delete and edit need both BoardsSee and BoardsCreateEditDelete, while every other
 * board operation needs only BoardsSee. The result is Authorize when the permissions are held and
 * NotApplicable otherwise, so this check never returns a Deny.
 */
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static partial class BoardRequirementRules
    {
        [System.Serializable]
        internal sealed class BoardPermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            /// <summary>
            /// Its operation tag selects which permissions the switch below requires.
            /// </summary>
            public BoardAuthorizationRequirement requirement;
            /// <summary>
            /// Its serverSpace is the key used to look up the caller's permissions.
            /// </summary>
            public SpaceResource resource;
            public AuthorizationHandlerContext context;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BoardPermissionCheck(AuthorizationHandlerContext context, BoardAuthorizationRequirement requirement, SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // An F# None option is null at runtime, so a null here means no permissions are
                // recorded for the caller in this space.
                Microsoft.FSharp.Core.FSharpOption<SpaceEffectivePermissions> spacePermissionsOption = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);

                if (spacePermissionsOption != null)
                {
                    SpaceEffectivePermissions spacePermissions = spacePermissionsOption.Value;

                    bool hasPermission;
                    switch (requirement.operationName.Tag)
                    {
                        case BoardsOperationName.Tags.BoardsCreate:
                        case BoardsOperationName.Tags.BoardsDelete:
                        case BoardsOperationName.Tags.BoardsEdit:
                            // Both permissions must be present. For example, a caller holding only
                            // BoardsSee fails BoardsEdit but passes any operation that falls to
                            // the default case.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee)
                                && spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsCreateEditDelete);
                            break;
                        default:
                            // Every board operation other than create, delete and edit is
                            // read-like and needs only BoardsSee.
                            hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee);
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
