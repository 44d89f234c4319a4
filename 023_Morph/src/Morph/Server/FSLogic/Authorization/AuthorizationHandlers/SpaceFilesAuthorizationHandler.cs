/*
 * Authorizes file operations inside a space. The handler keeps no fields. HandleRequirementAsync
 * pairs the context, the files requirement and the space resource in a FilesCheck from FilesRules,
 * and returns the Task that Ply's runAsTask produces.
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
    public class SpaceFilesAuthorizationHandler : AuthorizationHandler<FilesAuthorizationRequirement, SpaceResource>
    {
        /// <summary>
        /// The RequirementResult comes entirely from FilesRules. This override only chooses which
        /// check runs for a FilesAuthorizationRequirement paired with a SpaceResource.
        /// </summary>
        public override Task<RequirementResult> HandleRequirementAsync(AuthorizationHandlerContext context, FilesAuthorizationRequirement requirement, SpaceResource resource)
        {
            return Ply.TplPrimitives.runAsTask<RequirementResult>(new FilesRules.FilesCheck(context, requirement, resource));
        }
    }

}
