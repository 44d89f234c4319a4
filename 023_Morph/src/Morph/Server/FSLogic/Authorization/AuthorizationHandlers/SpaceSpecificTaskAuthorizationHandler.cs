/*
 * Handler for a specific-task requirement against a SpaceTaskResource that decides through
 * SpaceTaskRequirementRules.SpaceTaskAccessCheck.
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
public class SpaceSpecificTaskAuthorizationHandler : AuthorizationHandler<SpecificTaskAuthorizationRequirement, SpaceTaskResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    SpecificTaskAuthorizationRequirement requirement,
    SpaceTaskResource resource)
  {
    // The check gets context, requirement and the task resource; runAsTask starts it and returns
    // its Task, so callers must await the result.
    return TplPrimitives.runAsTask<RequirementResult>(new SpaceTaskRequirementRules.SpaceTaskAccessCheck(context, requirement, resource));
  }
}
