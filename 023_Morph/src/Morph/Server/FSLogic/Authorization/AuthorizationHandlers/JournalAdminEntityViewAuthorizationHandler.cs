/*
 * Answers journal entity view requirements on the administrator side. HandleRequirementAsync
 * builds a JournalAdminViewRequirementRun and returns the Task that Ply's runAsTask produces.
 * JournalUserEntityViewAuthorizationHandler is bound to the same requirement and resource types.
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
    public class JournalAdminEntityViewAuthorizationHandler : AuthorizationHandler<JournalEntityViewAuthorizationRequirement, JournalEntityResource>
    {
        /// <summary>
        /// Only the context is passed on, and both the requirement and the journal resource are
        /// ignored. The result therefore cannot depend on which journal record is being viewed.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, JournalEntityViewAuthorizationRequirement requirement, JournalEntityResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new JournalEntityHandlerHolder.JournalAdminViewRequirementRun(context));
        }
    }

}
