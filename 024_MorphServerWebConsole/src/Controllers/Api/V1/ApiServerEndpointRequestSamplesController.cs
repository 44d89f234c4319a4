/*
 * Reads and purges the request samples recorded for one API server endpoint in the current space.
 * Both actions follow the same order. They authorize the initiator against the configuration
 * requirements, parse the endpoint id, and map the result-type route value to its model. Then they
 * resolve the space's API module and check that the endpoint exists in it, and finally look up the
 * module's request-samples registry. A missing module or endpoint gives 404. A missing registry is
 * not an error: reading returns an empty list and purging returns 204. Reading and purging take
 * the same endpoint, result type and optional HTTP method filter.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.Dto.V1.CustomApiServer.EndpointRequestSamples;
using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using Morph.Server.WebConsole.DtoBuilders.V1.CustomApiServer;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// The route carries both {spaceid} and {endpointId}; only endpointId is bound, and the space comes
/// from _currentContext.
/// </summary>
[Route("api/v1/space/{spaceid}/api-server/endpoints/{endpointId}/request-samples")]
[TrackRecentSection(TrackedFeature.CustomApiServer)]
public class ApiServerEndpointRequestSamplesController : FeatureBaseApiController
{
    #region Dependencies

    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
    private readonly IApiServerRequestSamplesRegistryService _apiServerRequestSamplesRegistryService;

    public ApiServerEndpointRequestSamplesController(ICurrentContext currentContext, IAuthorizationService authorizationService,
        IApiServerModulesOrchestrator apiServerModulesOrchestrator, IApiServerRequestSamplesRegistryService apiServerRequestSamplesRegistryService)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _apiServerRequestSamplesRegistryService = apiServerRequestSamplesRegistryService;
    }

    #endregion

    /// <summary>
    /// {result} binds to the result-type DTO and the trailing {httpMethod?} may be omitted. The
    /// include query value selects which sample segments the DTO builder puts into the output.
    /// </summary>
    [HttpGet("items/{result}/{httpMethod?}")]
    public async Task<IActionResult> GetItems(string endpointId, [FromRoute(Name = "result")] ApiEndpointRequestResultTypeDto resultTypeDto, [FromQuery(Name = "include")] ApiEndpointRequestSampleSegmentDto include, [FromRoute(Name = "httpMethod")] string optionalHttpMethod, System.Threading.CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        var resource = new SpaceResource(space);
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext, resource, CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        // Authorization runs before any module or endpoint lookup, so unauthorized callers get
        // Challenge rather than a 404 that would reveal configuration.
        if (!authResult.Succeeded) return Challenge(_currentContext);

        var theEndpointId = ApiEndpointId.FromString(endpointId);
        // The DTO enum is mapped to the model result type used by the registry's query methods.
        var queryResultType = ApiEndpointRequestResultTypeDtoBuilder.ToModel(resultTypeDto);

        // GetFor returns an option; None means the space has no API module, answered with 404.
        var module = _apiServerModulesOrchestrator.GetFor(space);
        if (module.IsNone())
            return ErrorResponseBuilder.NotFound("Api module not configured");

        // The endpoint must exist in the module's configuration, so an unknown id gives 404
        // instead of an empty sample list.
        if (module.Value.Endpoints.TryGetEndpointOption(theEndpointId).IsNone())
            return ErrorResponseBuilder.NotFound("Api endpoint not found");

        // The module may have no request-samples registry yet; then the endpoint is valid but has
        // no samples, so an empty list is returned.
        var queryModuleRequestsTransaction = _apiServerRequestSamplesRegistryService.TryGetFor(module.Value);
        if (queryModuleRequestsTransaction.IsNone())
            return Ok(ApiEndpointRequestSamplesListDtoBuilder.Empty(theEndpointId));

        // The optional method is turned into an option with SomeIfNotNullOrWhiteSpace before
        // filtering.
        var responses = queryModuleRequestsTransaction.Value.GetAllBy(theEndpointId, queryResultType, optionalHttpMethod.SomeIfNotNullOrWhiteSpace());
        // The module's environment settings are passed to the builder along with the include
        // selection.
        var result = ApiEndpointRequestSamplesListDtoBuilder.ToDto(theEndpointId, responses, module.Value.Environment.Settings, include);
        return Ok(result);
    }

    /// <summary>
    /// Same route and filters as GetItems, minus include, so a purge removes what the matching
    /// query would list.
    /// </summary>
    [HttpDelete("items/{result}/{httpMethod?}")]
    public async Task<IActionResult> PurgeRequests(string endpointId, [FromRoute(Name = "result")] ApiEndpointRequestResultTypeDto resultTypeDto, [FromRoute(Name = "httpMethod")] string optionalHttpMethod, System.Threading.CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        var resource = new SpaceResource(space);
        var authResult = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext, resource, CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!authResult.Succeeded) return Challenge(_currentContext);

        var theEndpointId = ApiEndpointId.FromString(endpointId);
        var queryResultType = ApiEndpointRequestResultTypeDtoBuilder.ToModel(resultTypeDto);

        var module = _apiServerModulesOrchestrator.GetFor(space);
        if (module.IsNone())
            return ErrorResponseBuilder.NotFound("Api module not configured");

        if (module.Value.Endpoints.TryGetEndpointOption(theEndpointId).IsNone())
            return ErrorResponseBuilder.NotFound("Api endpoint not found");

        var queryModuleRequestsTransaction = _apiServerRequestSamplesRegistryService.TryGetFor(module.Value);
        // With no registry there is nothing to purge, so the answer matches a successful purge.
        if (queryModuleRequestsTransaction.IsNone())
            return NoContent();

        // Purge is called synchronously and does not take the request's cancellation token.
        queryModuleRequestsTransaction.Value.Purge(theEndpointId, queryResultType, optionalHttpMethod.SomeIfNotNullOrWhiteSpace());
        return NoContent();
    }
}
