/*
 * Authorizes any request on a space the caller can access at all. SpaceAccessCheck captures the
 * context and the resource. Invoke asks the effective permissions whether the caller has access to
 * the resource's server space. It returns Authorize if so and NotApplicable otherwise, without
 * looking at the operation or any role permission.
 */
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace App.Connectors
{
    internal static class SpaceAccessRules
    {
        [System.Serializable]
        internal sealed class SpaceAccessCheck : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult>>
        {
            public SpaceResource resource;
            public AuthorizationHandlerContext context;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SpaceAccessCheck(AuthorizationHandlerContext context, SpaceResource resource)
            {
                this.context = context;
                this.resource = resource;
            }

            public override Ply.Ply<Morph.Server.FSLogic.Models.AuthorizationModels.RequirementResult> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // HasSpaceAccess alone decides the result; no individual space permission is
                // checked.
                if (context.effectivePermissions.HasSpaceAccess(resource.serverSpace))
                {
                    return new Ply.Ply<RequirementResult>(RequirementResult.Authorize);
                }

                return new Ply.Ply<RequirementResult>(RequirementResult.NotApplicable);
            }
        }
    }
}
