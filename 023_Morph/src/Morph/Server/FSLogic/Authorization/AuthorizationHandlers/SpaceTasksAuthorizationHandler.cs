/*
 * Authorizes operations on tasks in a space. HandleRequirementAsync builds a
 * SpaceTasksRequirementRun from the context, requirement and space resource, and returns the Task
 * that Ply's runAsTask produces.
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
    public class SpaceTasksAuthorizationHandler : AuthorizationHandler<TasksAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// This mirrors the task groups handler but uses the SpaceTasksRequirementRun; all three
        /// arguments are forwarded unchanged.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, TasksAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new SpaceTasksHandlerHolder.SpaceTasksRequirementRun(context, requirement, resource));
        }
    }

}
