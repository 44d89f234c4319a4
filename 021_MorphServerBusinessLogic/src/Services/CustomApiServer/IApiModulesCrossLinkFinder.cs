/*
 * Computes environment cross-links for an array of API modules, keyed by string in the result.
 */
using System.Collections.Generic;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public interface IApiModulesCrossLinkFinder
{
    Dictionary<string, ApiServerEnvironmentCrossLinks> FindCrossLinks(ApiServerModule[] modules);
}
