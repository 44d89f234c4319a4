/*
 * Authorizes operations on a single computation item. HandleRequirementAsync passes the context,
 * requirement and resource, together with the handler itself, to a ComputationItemRequirementFunc,
 * and returns the Task that Ply's runAsTask produces from it. The two internal helpers work on the
 * same instance: one compares users and the other picks a permission check per operation.
 */
using System.Net;
using System.Threading.Tasks;
using System;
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
using CS = Morph.Server.FSLogic.Authorization.OperationNames.ComputationItemOperation;
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ComputationItemAuthorizationHandler : AuthorizationHandler<ComputationItemAuthorizationRequirement, ComputationItemResource>
    {
        /// <summary>
        /// The decision is whatever RequirementResult the returned task completes with. This method
        /// only builds the func and adds nothing to the result.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, ComputationItemAuthorizationRequirement requirement, ComputationItemResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new ComputationItemAuthorizer.ComputationItemRequirementFunc(this, context, requirement, resource));
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1
        })]
        internal bool isSameUser(InitiatorContext initiatorContext, IUserIdentity user)
        {
            return user.UserId.Equals(initiatorContext.userIdentity.UserId, LanguagePrimitives.GenericEqualityComparer);
        }

        [CompilationArgumentCounts(new int[]
        {
            1,
            1,
            1,
            1
        })]
        internal bool evaluateHasPermission(IUserIdentity user, ComputationItemResource resource, SpaceEffectivePermissions permissions, ComputationItemOperation operationName)
        {
            switch (operationName.Tag)
            {
                case 1:
                    return ComputationItemAuthorizer.IsComputationItemAuthorized(this, user, resource, permissions, null);
                case 2:
                    return ComputationItemAuthorizer.IsComputationItemAuthorized(this, user, resource, permissions, null);
                default:
                    return ComputationItemAuthorizer.IsComputationItemAuthorized(this, user, resource, permissions, null);
            }
        }
    }

}
