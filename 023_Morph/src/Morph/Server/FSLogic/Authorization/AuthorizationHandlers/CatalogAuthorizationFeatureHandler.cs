/*
 * Handler for catalog requirements on a space whose result comes from
 * DataCatalogRules.DataCatalogDisabledDenial.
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
public class CatalogAuthorizationFeatureHandler : AuthorizationHandler<CatalogAuthorizationRequirement, SpaceResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    CatalogAuthorizationRequirement requirement,
    SpaceResource resource)
  {
    // Only the space resource is passed in and the context and requirement are ignored, so the
    // identity of the caller cannot change the result.
    return TplPrimitives.runAsTask<RequirementResult>(new DataCatalogRules.DataCatalogDisabledDenial(resource));
  }
}
