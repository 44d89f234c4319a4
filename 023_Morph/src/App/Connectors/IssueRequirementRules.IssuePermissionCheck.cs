/*
 * Connects a space resource to EvaluateIssuePermission for issue operations. IssuePermissionCheck
 * captures the context, the requirement and the resource. Invoke looks up the caller's permissions
 * for the resource's server space. Only when some exist does it pass the operation check to
 * EvaluateIssuePermission; when none exist it returns NotApplicable.
 */
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static partial class IssueRequirementRules
    {
        [System.Serializable]
        internal sealed class IssuePermissionCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public IssueAuthorizationRequirement requirement;
            public SpaceResource resource;
            public AuthorizationHandlerContext context;

            [System.Diagnostics.DebuggerNonUserCode]
            internal IssuePermissionCheck(AuthorizationHandlerContext context, IssueAuthorizationRequirement requirement, SpaceResource resource)
            {
                this.context = context;
                this.requirement = requirement;
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // A null result means the caller has no permissions in this space.
                Microsoft.FSharp.Core.FSharpOption<SpaceEffectivePermissions> spacePermissionsOption = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);

                // The null test meets the precondition of EvaluateIssuePermission, which reads the
                // option's Value without checking it.
                if (spacePermissionsOption != null)
                {
                    // Null is passed as the unit argument, since null is how F# represents unit at
                    // runtime.
                    return IssueRequirementRules.EvaluateIssuePermission(requirement, spacePermissionsOption, null);
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
