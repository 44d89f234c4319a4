/*
 * Authorizes file picker use when no space is involved, so the requirement has no resource type
 * parameter. HandleRequirementAsync builds a FilePickerNoSpaceCheck and returns the Task that
 * Ply's runAsTask makes of it.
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
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Authorization.Requirements;
using HinqExpression = System.Linq.Expressions.Expression;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class FilePickerNoSpaceAuthorizationHandler : AuthorizationHandler<FilePickerNoSpaceAuthorizationRequirement>
    {
        /// <summary>
        /// Uses the same FilePickerInSpaceRules holder as the in-space handler, but only the
        /// context and the requirement reach this check.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, FilePickerNoSpaceAuthorizationRequirement requirement)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new FilePickerInSpaceRules.FilePickerNoSpaceCheck(context, requirement));
        }
    }

}
