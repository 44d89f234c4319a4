/*
 * Authorizes operations on connectors shared within a space. It builds a SpaceSharedConnectorCheck
 * from the context, requirement and space resource, then returns the Task that Ply's runAsTask
 * produces from it.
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
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Interfaces;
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
    public class SpaceSharedConnectorsAuthorizationHandler : AuthorizationHandler<SpaceSharedConnectorAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// The base class's generic arguments bind this override to a
        /// SpaceSharedConnectorAuthorizationRequirement paired with a SpaceResource. The check
        /// receives all three values unchanged.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, SpaceSharedConnectorAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceSharedConnectorRules.SpaceSharedConnectorCheck(context, requirement, resource));
        }
    }

}
