/*
 * Authorizes access to remote files in a space. HandleRequirementAsync builds a
 * RemoteFilesAccessCheck and returns the Task that Ply's runAsTask produces from it. The handler
 * holds no fields.
 */
using System.Net;
using System.Threading.Tasks;
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Collections;
using Operators = Microsoft.FSharp.Core.Operators;

using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class RemoteFilesAuthorizationHandler : AuthorizationHandler<RemoteFilesAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// The requirement is not passed on, and only the context and the space resource reach the
        /// check. As a result, every RemoteFilesAuthorizationRequirement is judged the same way for
        /// a given context and space.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, RemoteFilesAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new RemoteFilesAccessRules.RemoteFilesAccessCheck(context, resource));
        }
    }

}
