/*
 * Authorizes operations on task groups in a space. HandleRequirementAsync builds a
 * SpaceTaskGroupsRequirementRun from the context, requirement and space resource, and returns the
 * Task that Ply's runAsTask makes of it. The tasks handler draws on the same
 * SpaceTasksHandlerHolder.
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
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class SpaceTaskGroupsAuthorizationHandler : AuthorizationHandler<TaskGroupsAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// Task groups get their own run object, separate from the one used for individual tasks,
        /// although both come from SpaceTasksHandlerHolder.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, TaskGroupsAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceTasksHandlerHolder.SpaceTaskGroupsRequirementRun(context, requirement, resource));
        }
    }

}
