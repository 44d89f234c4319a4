/*
 * Handler for catalog item requirements, the only handler here keyed on a CatalogItemResource
 * rather than a space or space task, using the CatalogItemDataCatalogCheck rule object.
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
public class CatalogItemAuthorizationFeatureHandler : AuthorizationHandler<CatalogItemAuthorizationRequirement, CatalogItemResource>
{
  public override Task<RequirementResult> HandleRequirementAsync(
    AuthorizationHandlerContext context,
    CatalogItemAuthorizationRequirement requirement,
    CatalogItemResource resource)
  {
    // The check sees only the catalog item resource, not the context or requirement, and Ply's
    // runAsTask turns it into the returned Task.
    return TplPrimitives.runAsTask<RequirementResult>(new AuthorizationRequirementHandlers.DataCatalogItemClosures.CatalogItemDataCatalogCheck(resource));
  }
}
