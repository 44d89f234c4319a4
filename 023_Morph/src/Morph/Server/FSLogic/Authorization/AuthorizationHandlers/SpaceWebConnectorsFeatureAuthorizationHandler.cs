/*
 * Checks whether the web connectors feature applies to a space. HandleRequirementAsync builds a
 * ConnectorsFeatureCheck from the space resource alone, and returns the Task that Ply's runAsTask
 * produces.
 */
using System.Net;
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Operators = Microsoft.FSharp.Core.Operators;

using App.Connectors;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class SpaceWebConnectorsFeatureAuthorizationHandler : AuthorizationHandler<SpaceWebConnectorsAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// Only the space resource reaches ConnectorsFeatureCheck, and the context and requirement
        /// are dropped. The result can depend on the space, but not on anything held only in the
        /// context.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, SpaceWebConnectorsAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new ConnectorsChecks.ConnectorsFeatureCheck(resource));
        }
    }

}
