/*
 * Gives API server controllers shared helpers built on services resolved from the current request:
 * a check that the initiator may configure the custom API server in the current space, a lookup of
 * that space's module as an F# option, and a not-found reply for when none exists.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

public abstract class ApiServerControllerBase : FeatureBaseApiController
{
    /// <summary>
    /// Resolved from the request's services on each access, so derived controllers need no
    /// constructor parameter for it.
    /// </summary>
    private IApiServerModulesOrchestrator ApiServerModulesOrchestrator =>
        HttpContext.RequestServices.GetRequiredService<IApiServerModulesOrchestrator>();

    protected async Task<bool> AuthorizeConfigurationAsync(CancellationToken cancellationToken)    
    {
        var cs = HttpContext.RequestServices.GetRequiredService<IAuthorizationService>();

        // Only the Succeeded flag is returned, so callers cannot tell why authorization failed.
        return (await cs.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), CustomApiServerOperations.ConfigurationRequirements,
                cancellationToken)).Succeeded;

    }

    protected FSharpOption<ApiServerModule> GetModule()
    {
        // None means the space has no module, the case ApiServerNotConfigured answers.
        return ApiServerModulesOrchestrator.GetFor(CurrentContext.Space);
    }

    protected IActionResult ApiServerNotConfigured()
    {
        return ErrorResponseBuilder.NotFound("The API Server is disabled or not configured.");
    }
}
