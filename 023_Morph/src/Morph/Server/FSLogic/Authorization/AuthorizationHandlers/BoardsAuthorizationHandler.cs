/*
 * Authorization handler for board requirements on a space that hands the decision to
 * BoardRequirementRules.BoardPermissionCheck.
 */
using App.Connectors;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Ply;

using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Authorization.AuthorizationHandlers;

[Serializable()]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public class BoardsAuthorizationHandler : AuthorizationHandler<BoardAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    BoardAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // Context, requirement and space resource all go to the check, which Ply's runAsTask starts
    // and exposes as a Task of RequirementResult.
    return TplPrimitives.runAsTask<RequirementResult>(new BoardRequirementRules.BoardPermissionCheck(context, requirement, resource));
  }
}
