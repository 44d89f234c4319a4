/*
 * Downloads a single file from a remote location configured in a space, through the file manager
 * service. The caller must be allowed to access remote locations. The request parameters are
 * turned into a file-manager session context, and the service's retrieval object supplies the
 * stream, length, content type, name and modification time for the response. The
 * TrackRecentSection attribute records the RemoteConnections feature, and ForbidNoLicenseAttribute
 * guards the action.
 */
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using Morph.Server.WebConsole.Services;
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Morph.DataDrivers.FileTransfer.Exceptions;
using Morph.Server.WebConsole.Helper;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.Dto.V1.FileManager;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.Filters;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.ViewModels;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Microsoft.Net.Http.Headers;

namespace Morph.Server.WebConsole.Controllers;

[ServiceFilter(typeof(RequireSpaceContextAttribute))]
[TrackRecentSection(TrackedFeature.RemoteConnections)]
public class RemoteFilesController : WebController
{
    private readonly ICurrentContext _currentContext;
    private readonly IAuthorizationService _authorizationService;
    private readonly IEventBusPipe<RemoteFilesController> _eventBusPipe;
    private readonly IFileManagerService _fileManagerService;

    public RemoteFilesController(ICurrentContext currentContext, IAuthorizationService authorizationService, IEventBusPipe<RemoteFilesController> eventBusPipe, IFileManagerService fileManagerService)
    {
        _currentContext = currentContext;
        _authorizationService = authorizationService;
        _eventBusPipe = eventBusPipe;
        _fileManagerService = fileManagerService;
    }

    [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
    [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
    public async Task<IActionResult> GetFile(
        [FromQuery, Required] CommonParametersDto commonParameters,
        [FromQuery] string parentFolderPath,
        [FromQuery, Required] string fileName,
        CancellationToken cancellationToken)
    {
        var space = _currentContext.Space;

        // Check if user has access to remote locations
        var authorizationResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
            new SpaceResource(space),
            RemoteFilesOperations.AccessRemoteLocations,
            cancellationToken);
        // Challenge is WebController's override: a signed-in user gets 403, and an anonymous user
        // gets the cookie scheme challenge.
        if (!authorizationResult.Succeeded)
            return Challenge();

        // A missing folder query value is passed on as an empty string, not null. The same value
        // appears in the failure log message.
        parentFolderPath ??= string.Empty;

        try
        {
            // Run the request
            var fileRetrieval = await _fileManagerService.DownloadFile(_currentContext.InitiatorContext, FileManagerDtoMapper.ToFileManagerSessionContext(space, commonParameters), parentFolderPath, fileName, cancellationToken);
            // The retrieval is registered for disposal because the stream returned from it is
            // still read after the action returns.
            Response.RegisterForDispose(fileRetrieval);

            // Content-Length is set only when the retrieval knows the length; otherwise the
            // response is sent without it.
            if (fileRetrieval.ContentLength.HasValue)
                Response.ContentLength = fileRetrieval.ContentLength.Value;

            var result = await fileRetrieval.GetResultStream(cancellationToken);
            // The last-write time is treated as UTC and becomes the Last-Modified value. The null
            // ETag means no entity tag is sent.
            return File(result, fileRetrieval.ContentType, fileRetrieval.FileName, fileRetrieval.LastWriteTimeUtc.HasValue ? new DateTimeOffset(fileRetrieval.LastWriteTimeUtc.Value) : null, null);
        }
        catch (UnauthorizedAccessException)
        {
            return StatusCode(StatusCodes.Status403Forbidden);
        }
        catch (ServerFileNotFoundException)
        {
            return NotFound();
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex, $"Get remote file '{fileName}' in folder '{parentFolderPath}' failed");
            return Content(ex.Message ?? "Error occurred");
        }
    }
}
