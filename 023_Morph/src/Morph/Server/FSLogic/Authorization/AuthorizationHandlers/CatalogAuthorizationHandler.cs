/*
 * Handler for catalog requirements on a space that runs
 * CatalogRequirementRules.CatalogPermissionCheck, sharing its requirement and resource types with
 * CatalogAuthorizationFeatureHandler.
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
public class CatalogAuthorizationHandler : AuthorizationHandler<CatalogAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    CatalogAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // All three inputs go to the check, so both the user in the context and the space can affect
    // the RequirementResult returned through runAsTask.
    return TplPrimitives.runAsTask<RequirementResult>(new CatalogRequirementRules.CatalogPermissionCheck(context, requirement, resource));
  }
}
