using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.FilesLookup;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using IComputingAgentResolvingService = Morph.Server.BusinessLogic.Interfaces.IComputingAgentResolvingService;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API controller for file search operations in Morph.
/// </summary>
[Route("api/v1/space/{spaceid}/files-search")]
[TrackRecentSection(TrackedFeature.FilesOperations)]
public class SpaceFilesSearchController : FeatureBaseApiController
{
    private readonly IEventBusPipe<SpaceFilesSearchController> _eventBusPipe;
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpaceFilesSearchController"/> class.
    /// </summary>
    /// <param name="eventBusPipe">Event bus pipeline for handling events.</param>
    /// <param name="currentContext">Context for the current operation.</param>
    /// <param name="authorizationService">Service for handling authorization.</param>
    /// <param name="computingAgentResolvingService">Service for resolving computing agents.</param>
    public SpaceFilesSearchController(
        IEventBusPipe<SpaceFilesSearchController> eventBusPipe,
        ICurrentContext currentContext,
        IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService)
    {
        _eventBusPipe = eventBusPipe;
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _computingAgentResolvingService = computingAgentResolvingService;
    }

    /// <summary>
    /// Handles quick file search requests within the space folder structure.
    /// </summary>
    /// <param name="request">The search request containing lookup string, folder path, and file extensions.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <param name="offset">The starting position for the search results pagination.</param>
    /// <param name="limit">The maximum number of items to return.</param>
    /// <returns>A collection of matching files based on the search criteria.</returns>
    [HttpPost("quick")]
    public async Task<IActionResult> QuickFilesSearchAsync(
        [FromBody] FilesQuickSearchRequestDto request,
        CancellationToken cancellationToken,
        [FromQuery(Name = "offset"), Range(0, int.MaxValue)]
        int offset = 0,
        [FromQuery(Name = "limit"), Range(10, int.MaxValue)]
        int limit = 100)
    {
        // Authorization runs before any file system access, so a caller without list rights never
        // reaches the agent.
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(space), FilesOperations.FilesList, cancellationToken);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Files search in this space is forbidden.");
        }
        
        // The hidden-files check does not gate the request; its result only decides whether hidden
        // entries may appear in the results.
        var isHiddenAuthorized = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(space), FilesOperations.SeeHiddenFilesAndFolders, cancellationToken);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            // The unmapped public folder is passed alongside the mapped path, so the lookup knows
            // both the space root and the folder to search.
            var baseFolderPath = space.SpaceSettings.PublicFolder;
            var folderPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                request.FolderPath, cancellationToken);
            // Cancellation is checked between path mapping and the lookup so an abandoned request
            // does not start a potentially long scan.
            cancellationToken.ThrowIfCancellationRequested();
            
            // A null lookup string becomes empty and null extensions become an empty array, so the
            // lookup never receives nulls from an omitted field.
            var lookupResult = await agent.FileSystem.FilesLookup(
                new FilesLookupRequest(baseFolderPath, folderPath, request.LookupString ?? string.Empty, 
                    request.FileExtensions ?? [], isHiddenAuthorized.Succeeded),
                new PagingConfiguration(limit, offset), 
                cancellationToken);
            
            var responseDto = FilesQuickSearchDtoBuilder.ToDto(lookupResult);
            return Ok(responseDto);
        }
        catch (DirectoryNotFoundException)
        {
            // A missing folder is reported as 404 rather than a general failure.
            return ErrorResponseBuilder.NotFound("Specified folder not found.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // OperationCanceledException is excluded here so a cancelled request propagates
            // instead of being logged and answered as a server error.
            _eventBusPipe.LogException(ex, "Quick files search failed. Check the Server log for details.");
            return ErrorResponseBuilder.GeneralError("Quick files search failed.");
        }
    }
}
