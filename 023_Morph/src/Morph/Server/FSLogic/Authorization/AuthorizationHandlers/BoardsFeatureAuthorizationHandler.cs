/*
 * Second handler for the same board requirement and space resource pair, built on
 * BoardRequirementRules.CatalogFeatureDisabledDenial.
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
public class BoardsFeatureAuthorizationHandler : AuthorizationHandler<BoardAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    BoardAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // The check receives only the resource, so its result depends on the space alone and not on
    // the caller in the context or on the requirement.
    return TplPrimitives.runAsTask<RequirementResult>(new BoardRequirementRules.CatalogFeatureDisabledDenial(resource));
  }
}
