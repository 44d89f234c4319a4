/*
 * Authorizes file picker access within a space. The handler builds a FilePickerInSpaceCheck from
 * the context, requirement and space resource, and lets Ply's runAsTask turn it into the Task that
 * carries the RequirementResult. The class holds no fields, and each call builds a fresh check
 * object.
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
    public class FilePickerInSpaceAuthorizationHandler : AuthorizationHandler<FilePickerInSpaceAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// Every argument is forwarded unchanged, and the decision itself comes from
        /// FilePickerInSpaceRules.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, FilePickerInSpaceAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new FilePickerInSpaceRules.FilePickerInSpaceCheck(context, requirement, resource));
        }
    }

}
