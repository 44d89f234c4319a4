/*
 * Returns the custom API server environment of the current space. The response combines the
 * environment module with the platform's collection of allowed HTTP methods, and it carries an
 * ETag taken from the environment settings. A configuration-permission check runs first, and a
 * space with no API module gets a 404.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.CustomApiServer.Environments;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

[Route("api/v1/space/{spaceid}/api-server/environment")]
[TrackRecentSection(TrackedFeature.CustomApiServer)]
public class ApiServerEnvironmentController : FeatureBaseApiController
{
    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;

    private readonly ICurrentContext _currentContext;

    private readonly IAuthorizationService _authorizationService;

    private readonly IApiServerPlatformService _apiServerPlatformService;

    public ApiServerEnvironmentController(IApiServerModulesOrchestrator apiServerModulesOrchestrator, 
        ICurrentContext currentContext,
        IAuthorizationService authorizationService,
        IApiServerPlatformService apiServerPlatformService)
    {
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _apiServerPlatformService = apiServerPlatformService;
    }
    
    [HttpGet]
    [AllowNoLicenceAccess] // the controller is needed even without a license to allow to configure it according to the license
    public async Task<IActionResult> Get(CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;
        var inspectPermissions = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new FSLogic.Authorization.Resources.SpaceResource(space),
            FSLogic.Authorization.Operations.CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        // On failure the action stops before any module lookup, so no configuration is read for
        // the caller.
        if (!inspectPermissions.Succeeded)
        {
            return Challenge(_currentContext);
        }
        
        var optionApiModule = _apiServerModulesOrchestrator.GetFor(space);
        if (optionApiModule.IsNone())
        {
            // A space without an API module is reported as a missing environment.
            return ErrorResponseBuilder.NotFound("Environment not found");
        }

        // The HTTP method allowance comes from the platform service rather than the module, so the
        // DTO mixes per-space and platform-wide data.
        var dto = ApiEnvironmentDtoBuilder.ToDto(optionApiModule.Value, 
            _apiServerPlatformService.GetHttpMethodAllowanceCollection());
        
        // The ETag is built from Environment.Settings, the same value the settings controller tags
        // its responses with. Calling .Value here cannot fail, because the None case has already
        // returned above.
        return OkWithDocumentVersionETag(dto, OptionExt.OptionMap(optionApiModule, x => x.Environment.Settings).Value);
    }
}
