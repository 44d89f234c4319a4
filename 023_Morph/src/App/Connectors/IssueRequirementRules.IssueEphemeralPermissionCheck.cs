/*
 * Grants the issue settings operations from the caller's ephemeral permissions, without looking up
 * any space. IssueEphemeralPermissionCheck captures the context and the requirement. When the
 * ephemeral boardsRead flag is set, IssuesGetSettings and IssuesSetSettings are authorized and
 * every other issue operation is NotApplicable. Without boardsRead the result is always
 * NotApplicable.
 */
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static partial class IssueRequirementRules
    {
        [System.Serializable]
        internal sealed class IssueEphemeralPermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public AuthorizationHandlerContext context;
            public IssueAuthorizationRequirement requirement;

            [System.Diagnostics.DebuggerNonUserCode]
            internal IssueEphemeralPermissionCheck(AuthorizationHandlerContext context, IssueAuthorizationRequirement requirement)
            {
                this.context = context;
                this.requirement = requirement;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Only the ephemeral boardsRead flag is read here; no space permission set is
                // consulted.
                if (context.effectivePermissions.EphemeralPermissions.boardsRead)
                {
                    switch (requirement.operationName.Tag)
                    {
                        case IssuesOperationName.Tags.IssuesGetSettings:
                        case IssuesOperationName.Tags.IssuesSetSettings:
                            // Among the issue rules, this is the only path that authorizes
                            // IssuesSetSettings, because EvaluateIssuePermission always rejects
                            // it.
                            return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
                        default:
                            // Issue operations other than the settings ones are left to the
                            // space-based issue checks.
                            return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
                    }
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
