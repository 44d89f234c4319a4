/*
 * Exposes POST endpoints that create, rename, delete, hide and unhide folders inside a space's
 * public folder. Each action runs the same sequence: it checks a space-level permission through
 * the authorization service and returns a challenge if that fails, then resolves the space's
 * computing agent, maps client-relative paths onto the public folder through the agent's file
 * system, checks existence, performs the change and enqueues a folder event. The space and
 * initiator come from the per-request current context. Exceptions inside the try are logged
 * through the event bus pipe with the URL-decoded space-relative path and the user name, then
 * turned into error responses. Rename, delete, hide and unhide map UnauthorizedAccessException to
 * Forbidden.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using IComputingAgentResolvingService = Morph.Server.BusinessLogic.Interfaces.IComputingAgentResolvingService;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

/// <summary>
/// API controller for space folder operations in Morph.
/// </summary>
[Route("api/v1/space/{spaceid}/foldersops")]
[TrackRecentSection(TrackedFeature.FilesOperations)]
public class SpaceFoldersOperationsController : FeatureBaseApiController
{
    /// <summary>
    /// Read at the start of every action: it supplies the space whose settings and agent are used,
    /// and the initiator passed to authorization and to every event.
    /// </summary>
    private readonly ICurrentContext _currentContext;
    /// <summary>
    /// Used in two ways: to enqueue a folder event after a successful change, and to log exceptions
    /// caught by the actions.
    /// </summary>
    private readonly IEventBusPipe<SpaceFoldersOperationsController> _eventBusPipe;
    private readonly IAuthorizationService _authorizationService;
    private readonly IComputingAgentResolvingService _computingAgentResolvingService;

    /// <summary>
    /// Initializes a new instance of the <see cref="SpaceFoldersOperationsController"/> class.
    /// </summary>
    public SpaceFoldersOperationsController(
        ICurrentContext currentContext,
        IEventBusPipe<SpaceFoldersOperationsController> eventBusPipe,
        IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService)
    {
        _currentContext = currentContext;
        _eventBusPipe = eventBusPipe;
        _authorizationService = authorizationService;
        _computingAgentResolvingService = computingAgentResolvingService;
    }

    /// <summary>
    /// Creates a new folder in the specified location.
    /// </summary>
    /// <param name="requestDto">The folder creation request data.</param>
    /// <returns>No content result on success.</returns>
    [HttpPost("create")]
    public async Task<IActionResult> CreateFolder([FromBody] FolderCreateRequestDto requestDto)
    {
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, 
            new SpaceResource(space), FilesOperations.FolderCreate);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Folder creation in this space is forbidden");
        }
        
        // Computed before the try block so the catch block can put it in the log message; it is
        // used nowhere else.
        var userName = IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            
            // The parent folder is mapped first, and the new name is then mapped relative to that
            // physical result rather than to the public folder.
            var parentFolder = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                requestDto.FolderPath);
            // Only trailing whitespace is trimmed, so "Reports  " and "Reports" map to the same
            // path and the existence check treats them as one folder.
            var newFolderName = requestDto.FolderName.TrimEnd();
            var newFolderPrivatePath = await agent.FileSystem.MapPathAsync(parentFolder, newFolderName);
            
            // An existing folder gives 204 only when FailIfExists is false, which makes repeated
            // creation idempotent; otherwise the response is 409 Conflict.
            if (await agent.FileSystem.DirectoryExistsAsync(newFolderPrivatePath))
            {
                return requestDto.FailIfExists is false  
                    ? NoContent() 
                    : ErrorResponseBuilder.Conflict("Folder already exists");
            }
            
            await agent.FileSystem.DirectoryCreateDirectoryAsync(newFolderPrivatePath);
            // Reached only after creation returned without throwing; the event carries the mapped
            // physical path.
            _eventBusPipe.EnqueueEvent(new FolderCreatedEvent(_currentContext.InitiatorContext, _currentContext.Space, newFolderPrivatePath));
            return NoContent();
        }
        catch (Exception ex)
        {
            // The log names the space and the request's path pieces, joined and decoded, while the
            // client only receives a generic message.
            _eventBusPipe.LogException(ex,
                $"Folder creation failed /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, requestDto.FolderPath, requestDto.FolderName))} by {userName}");
            return ErrorResponseBuilder.GeneralError("An error occurred while creating folder.");
        }
    }

    /// <summary>
    /// Renames an existing folder in the specified location.
    /// </summary>
    /// <param name="request">The folder rename request data.</param>
    /// <returns>No content result on success.</returns>
    [HttpPost("rename")]
    public async Task<IActionResult> RenameFolder([FromBody] FolderRenameRequestDto request)
    {
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, 
            new SpaceResource(space), FilesOperations.FolderRename);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Renaming folder in this space is forbidden");
        }
        
        var userName = IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            // Guarantees exactly one slash before the name: "/data" + "old" becomes "/data/old",
            // and "/data/" is left as is.
            var folderPathExt = StringUtil.AppendIfNotEndsWith(request.FolderPath, "/");
            // Source and destination share the same parent path, so a rename can change only the
            // last segment and never moves the folder elsewhere.
            var filePhysicalPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                    folderPathExt +request.Name);
            var newPhysicalPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                folderPathExt + request.NewName);
            // The source is checked before the destination, so a missing source gives 404 even
            // when the destination also exists.
            if (await agent.FileSystem.DirectoryExistsAsync(filePhysicalPath) is false)
            {
                return ErrorResponseBuilder.NotFound("Source folder '" + request.Name + "' not found.");
            }
            
            // Follows the same rule as creation: an existing destination gives 204 only when
            // FailIfExists is false, and 409 otherwise; nothing is moved in either case.
            if (await agent.FileSystem.DirectoryExistsAsync(newPhysicalPath))
            {
                return request.FailIfExists is false  
                    ? NoContent() 
                    : ErrorResponseBuilder.Conflict("Destination folder '" + request.NewName + "' already exists.");
            }

            await agent.FileSystem.DirectoryMoveAsync(filePhysicalPath, newPhysicalPath);
            // The event carries the old physical path, not the new one.
            _eventBusPipe.EnqueueEvent(new FolderRenamedEvent(_currentContext.InitiatorContext, _currentContext.Space, filePhysicalPath));
            return NoContent();
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex,
                $"Failed to folder rename /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, request.FolderPath, request.Name))} => {request.NewName} by {userName}");
            // The exception has already been logged; only the response differs, with 403 for
            // access errors and a general error for everything else.
            if (ex is UnauthorizedAccessException)
            {
                return ErrorResponseBuilder.Forbidden("Folder access denied.");
            }
            return ErrorResponseBuilder.GeneralError("Unable to rename folder.");
        }
    }
    
    /// <summary>
    /// Deletes an existing folder.
    /// </summary>
    /// <param name="request">The folder deletion request data.</param>
    /// <returns>No content result on success.</returns>
    [HttpPost("delete")]
    public async Task<IActionResult> DeleteFolder([FromBody] FolderDeleteRequestDto request)
    {
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.FolderDeletion);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Folder deletion in this space is forbidden");
        }
        
        var userName = IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            // The client path is resolved against the public folder before it is compared with the
            // root below.
            var folderFullPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, request.FolderPath);
            // A trailing separator is added to both paths so the root comparison is not thrown off
            // by one side ending in a separator and the other not.
            var folderPhyPath = StringUtil.AppendIfNotEndsWith(folderFullPath, System.IO.Path.DirectorySeparatorChar.ToString());
            var publicFolderPath = StringUtil.AppendIfNotEndsWith(space.SpaceSettings.PublicFolder, System.IO.Path.DirectorySeparatorChar.ToString());
            // The comparison ignores case with the invariant culture. For example,
            // "C:\Data\Public" and "c:\data\public\" both end up as "...\public\" and match, so
            // the request is refused with 403.
            if (string.Equals(folderPhyPath, publicFolderPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return ErrorResponseBuilder.Forbidden("Public folder deletion is prohibited.");
            }
            // Only an explicit true for FailIfNotFound gives 404; false or null treats the folder
            // as already deleted and returns 204.
            if (await agent.FileSystem.DirectoryExistsAsync(folderPhyPath) is false)
            {
                return request.FailIfNotFound == true
                  ? ErrorResponseBuilder.NotFound("Folder does not exist.")
                  : NoContent();
            }
            // Files are searched recursively first, and directories are queried only if no file
            // was found. A single file or subfolder anywhere blocks the deletion with 409, so this
            // action removes empty folders only.
            var folderContainsElements = (await agent.FileSystem.DirectoryGetFilesRecursiveAsync(folderPhyPath, "*")).Length > 0; 
            if (folderContainsElements is false)
            {
                folderContainsElements = (await agent.FileSystem.DirectoryGetDirectoriesAsync(folderPhyPath, true)).Length > 0;
            }

            if (folderContainsElements)
            {
                return ErrorResponseBuilder.Conflict("Can't remove folder. The folder is not empty.");
            }
            
            await agent.FileSystem.DirectoryDeleteAsync(folderPhyPath);
            // The deleted event carries the path with the trailing separator added above.
            _eventBusPipe.EnqueueEvent(new FolderDeletedEvent(_currentContext.InitiatorContext, _currentContext.Space, folderPhyPath));
            return NoContent();
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex,
                $"Failed to folder deletion /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, request.FolderPath))} by {userName}");
            if (ex is UnauthorizedAccessException)
            {
                return ErrorResponseBuilder.Forbidden("Folder access denied.");
            }
            return ErrorResponseBuilder.GeneralError("Unable to delete folder.");
        }
    }
    
    /// <summary>
    /// Hides an existing folder.
    /// </summary>
    /// <param name="request">The folder hide request data.</param>
    /// <returns>No content result on success.</returns>
    [HttpPost("hide")]
    public async Task<IActionResult> HideFolder([FromBody] FolderHideUnhideRequestDto request)
    {
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.HideAndUnHideFolders);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Hiding folder in this space is forbidden");
        }
        
        var userName = IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            // A null FolderPath falls back to the root, so null with Name "Archive" becomes
            // "/Archive" before mapping.
            var folderPathExt = StringUtil.AppendIfNotEndsWith((request.FolderPath ?? "/"), "/");
            var filePhysicalPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                folderPathExt+request.Name);

            // Compared after mapping, so any request that resolves to the public folder root is
            // rejected before the existence check or any change.
            if (PathUtilityHelper.ArePathsEquivalent(filePhysicalPath, space.SpaceSettings.PublicFolder))
            {
                return ErrorResponseBuilder.Forbidden("Space public folder must remain visible in accordance with the system requirements.");
            }
            
            if (await agent.FileSystem.DirectoryExistsAsync(filePhysicalPath) is false)
            {
                return ErrorResponseBuilder.NotFound("Folder '" + request.Name + "' not found.");
            }
            // The file system reports through a boolean whether it hid the folder; the event is
            // raised only when it did, but the client gets 204 either way.
            var hideResult = await agent.FileSystem.DirectoryHideAsync(filePhysicalPath);
            if (hideResult)
            {
                _eventBusPipe.EnqueueEvent(new FolderHiddenEvent(_currentContext.InitiatorContext, _currentContext.Space, filePhysicalPath));
            }
            
            return NoContent();
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex,
                $"Failed to hide folder /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, request.FolderPath, request.Name))} by {userName}");
            if (ex is UnauthorizedAccessException)
            {
                return ErrorResponseBuilder.Forbidden("Folder access denied.");
            }
            return ErrorResponseBuilder.GeneralError("Unable to hide folder.");
        }
    }
    
    /// <summary>
    /// Unhides an existing folder.
    /// </summary>
    /// <param name="request">The folder unhide request data.</param>
    /// <returns>No content result on success.</returns>
    [HttpPost("unhide")]
    public async Task<IActionResult> UnhideFolder([FromBody] FolderHideUnhideRequestDto request)
    {
        var space = _currentContext.Space;
        var isAllowed = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.HideAndUnHideFolders);
        if (isAllowed.Succeeded is false)
        {
            return Challenge(_currentContext, "Unhiding folder in this space is forbidden");
        }
        
        var userName = IdentityHelper.GetUserName(User.Identity, HttpContext.Connection.RemoteIpAddress);
        try
        {
            var agent = _computingAgentResolvingService.ResolveAgent(space);
            // Same root fallback as in hiding: a null FolderPath with Name "Archive" is mapped as
            // "/Archive".
            var folderPathExt = StringUtil.AppendIfNotEndsWith((request.FolderPath ?? "/"), "/");
            var filePhysicalPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, 
                folderPathExt+request.Name);
            
            if (await agent.FileSystem.DirectoryExistsAsync(filePhysicalPath) is false)
            {
                return ErrorResponseBuilder.NotFound("Folder '" + request.Name + "' not found.");
            }
            // As with hiding, the event depends on the boolean result while the response stays 204
            // regardless.
            var unhideResult = await agent.FileSystem.DirectoryUnhideAsync(filePhysicalPath);
            if (unhideResult)
            {
                _eventBusPipe.EnqueueEvent(new FolderUnhiddenEvent(_currentContext.InitiatorContext, _currentContext.Space, filePhysicalPath));
            }
            
            return NoContent();
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex,
                $"Failed to unhide folder /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, request.FolderPath, request.Name))} by {userName}");
            if (ex is UnauthorizedAccessException)
            {
                return ErrorResponseBuilder.Forbidden("Folder access denied.");
            }
            return ErrorResponseBuilder.GeneralError("Unable to unhide folder.");
        }
    }
}
