/*
 * Maps an issue operation to the space permissions it needs and turns the answer into a
 * requirement result. EvaluateIssuePermission reads the Value of the option it receives, so
 * callers must pass Some. IssuePermissionCheck calls it only after a null test. Create, modify,
 * snooze and forward need BoardsSee plus IssuesCreateModifyForwardSnooze. Archive, restore and
 * delete need BoardsSee plus IssuesArchiveAndRestore. All other operations need BoardsSee alone.
 */
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static partial class IssueRequirementRules
    {
        internal static Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> EvaluateIssuePermission(IssueAuthorizationRequirement requirement, Microsoft.FSharp.Core.FSharpOption<SpaceEffectivePermissions> matchValue, Microsoft.FSharp.Core.Unit unitVar)
        {
            // If matchValue were None, which is null, reading Value would throw. This is why the
            // option must be Some.
            SpaceEffectivePermissions spacePermissions = matchValue.Value;

            bool hasPermission;
            switch (requirement.operationName.Tag)
            {
                case IssuesOperationName.Tags.IssuesCreate:
                case IssuesOperationName.Tags.IssuesModify:
                case IssuesOperationName.Tags.IssuesSnooze:
                case IssuesOperationName.Tags.IssuesForward:
                    // The operation needs both BoardsSee and the create, modify, forward and
                    // snooze permission. BoardsSee alone is not enough.
                    hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee)
                        && spacePermissions.effectivePermissions.Contains(SpaceRolePermission.IssuesCreateModifyForwardSnooze);
                    break;
                case IssuesOperationName.Tags.IssuesArchive:
                case IssuesOperationName.Tags.IssuesRestore:
                case IssuesOperationName.Tags.IssuesDelete:
                    // Delete is grouped with archive and restore, so it needs
                    // IssuesArchiveAndRestore rather than the create and modify permission.
                    hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee)
                        && spacePermissions.effectivePermissions.Contains(SpaceRolePermission.IssuesArchiveAndRestore);
                    break;
                // Space permissions never grant IssuesSetSettings; even a caller holding every
                // space permission gets NotApplicable here. IssueEphemeralPermissionCheck is the
                // path that can authorize it.
                case IssuesOperationName.Tags.IssuesSetSettings:
                    hasPermission = false;
                    break;
                default:
                    hasPermission = spacePermissions.effectivePermissions.Contains(SpaceRolePermission.BoardsSee);
                    break;
            }

            if (hasPermission)
            {
                return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
            }

            // Lacking a permission gives NotApplicable, not Deny.
            return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
        }
    }
}
