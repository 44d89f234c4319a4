/*
 * Serves the journal of finished workflow runs for one custom API endpoint in the current space,
 * one page at a time. The GET and POST actions both delegate to FetchData, and only the POST one
 * supplies a filter set taken from the request body. FetchData checks configuration permission on
 * the space, finds the space's API module and then the endpoint inside it, and returns 404 if
 * either is missing. It then fills the injected query builder with a filter, page size,
 * continuation token and direction, calls Build, and hands the query to the records fetcher, whose
 * result becomes the response body.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Journal;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.WebConsole.DtoBuilders;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1;


/// <summary>
/// The spaceid route value is never read by these actions; FetchData takes the space from the
/// current context.
/// </summary>
[Route("api/v1/space/{spaceid}/api-server/endpoints/{endpointId}/journal")]
[TrackRecentSection(TrackedFeature.CustomApiServer)]
public class ApiServerEndpointWorkflowsJournalController : FeatureBaseApiController
{
    private readonly ICurrentContext _currentContext;

    private readonly IAuthorizationService _authorizationService;

    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;

    private readonly IWorkflowsJournalRecordsFetcher _journalRecordsFetcher;

    public ApiServerEndpointWorkflowsJournalController(ICurrentContext currentContext,
        IAuthorizationService authorizationService, IApiServerModulesOrchestrator apiServerModulesOrchestrator,
        IWorkflowsJournalRecordsFetcher journalRecordsFetcher)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _journalRecordsFetcher = journalRecordsFetcher;
    }
    
    /// <summary>
    /// The continuation token is optional in the route, so the first page is requested without it;
    /// maxItems is a ushort, so it cannot be negative and cannot exceed 65535.
    /// </summary>
    [HttpGet("workflows/{direction}/{continuationToken?}")]
    public async Task<IActionResult> GetFinishedRuns(
        string endpointId,
        CancellationToken cancellationToken,
        [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
        [FromRoute]
        string continuationToken,
        [FromRoute]
        NavigationDirectionDto direction = NavigationDirectionDto.Topdown,
        [FromQuery]
        ushort maxItems = 50
    )
    {
        // Passes null where the POST action passes the body filter set; otherwise the two actions
        // follow the same path.
        return await FetchData(endpointId, cancellationToken, journalQueryBuilder, null, continuationToken, direction, maxItems);
    }
    
    /// <summary>
    /// POST is used here only so that a filter set can travel in the body; it reads data and
    /// changes nothing.
    /// </summary>
    [HttpPost("workflows/{direction}/{continuationToken?}")]
    public async Task<IActionResult> FilterFinishedRuns(
        string endpointId,
        CancellationToken cancellationToken,
        [FromBody] Dto.V1.Journal.Filters.FinishedWorkflowsFilterSetDto requestDto,
        [FromRoute]
        string continuationToken,
        [FromServices] IWorkflowsJournalQueryBuilder journalQueryBuilder,
        [FromRoute]
        NavigationDirectionDto direction = NavigationDirectionDto.Topdown,
        [FromQuery]
        ushort maxItems = 50     
        )
    {
        return await FetchData(endpointId, cancellationToken, journalQueryBuilder, requestDto, continuationToken, direction, maxItems);
    }

    private async Task<IActionResult> FetchData(string endpointId, CancellationToken cancellationToken,
        IWorkflowsJournalQueryBuilder journalQueryBuilder,
        Dto.V1.Journal.Filters.FinishedWorkflowsFilterSetDto requestDto,
        string continuationToken, NavigationDirectionDto direction, ushort maxItems)
    {
        var space = _currentContext.Space;
        // Reading the journal needs the same configuration requirement that the environment
        // endpoints check.
        var inspectPermissions = await _authorizationService.AuthorizeAsync(
            _currentContext.InitiatorContext,
            new FSLogic.Authorization.Resources.SpaceResource(space),
            FSLogic.Authorization.Operations.CustomApiServerOperations.ConfigurationRequirements, cancellationToken);
        if (!inspectPermissions.Succeeded)
        {
            // The check runs before any lookup, so an unauthorized caller gets a challenge and
            // cannot learn whether the module or endpoint exists.
            return Challenge(_currentContext);
        }

        var endpointIdRef = ApiEndpointId.FromString(endpointId);
        var optionApiModule = _apiServerModulesOrchestrator.GetFor(space);
        if (optionApiModule.IsNone())
        {
            // The two not-found cases use different messages, so a client can tell a missing
            // module from a missing endpoint.
            return ErrorResponseBuilder.NotFound("Api module not configured");
        }
        var endpointOption = optionApiModule.Value.Endpoints.TryGetEndpointOption(endpointIdRef);
        if (endpointOption.IsNone())
        {
            return ErrorResponseBuilder.NotFound("Api endpoint not found");
        }

        // The filter is built from the space name and the endpoint's current URL path, not from
        // its id, so the journal is matched by path.
        journalQueryBuilder
            .WithFilter(JournalFiltersMapper.MapFinishedWorkflowsCustomApiEndpointFilter(
                space.Name,
                endpointOption.Value.Definition.UrlPath,
                requestDto)
            )
            .WithMaxItems(maxItems)
            .WithContinuationToken(continuationToken)
            .WithDirection(direction);
        // Build is called only after every With call, so the query carries all four settings.
        var queryToExecute = journalQueryBuilder.Build();
        var journalRecords = await _journalRecordsFetcher.FetchData(queryToExecute, cancellationToken);
        // The fetched records are returned unchanged with status 200.
        return Ok(journalRecords);
    }
}
