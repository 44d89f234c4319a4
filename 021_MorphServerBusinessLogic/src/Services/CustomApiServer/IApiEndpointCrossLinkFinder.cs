/*
 * Computes cross-links for an array of compiled endpoint models and returns them keyed by
 * ApiEndpointId.
 */
using System.Collections.Generic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiEndpointCrossLinkFinder
{
    Dictionary<ApiEndpointId, ApiEndpointCrossLinks> FindCrossLinks(ApiEndpointCompiledModel[] compiledModels);
}
