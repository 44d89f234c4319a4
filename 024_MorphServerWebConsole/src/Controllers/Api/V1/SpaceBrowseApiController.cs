/*
 * Lists one folder under a space's public folder for the browse API. GetList first checks that the
 * caller may list files in the current space. It then resolves the space's computing agent, and
 * every file-system step goes through that agent: mapping the requested path, reading drive free
 * space and browsing the folder. The response holds sorted folders and files with temporary files
 * left out, hidden entries only when the caller holds the hidden-files permission, and a
 * breadcrumb chain built from the folder's position below the public folder. File-system failures
 * become forbidden, not-found or general error responses.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using UsageTracker = Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/browse")]
    [TrackRecentSection(UsageTracker.TrackedFeature.File)]
    public class SpaceBrowseApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly IFileUtils fileUtils;

        public SpaceBrowseApiController(ICurrentContext currentContext, IAuthorizationService authorizationService,
            IComputingAgentResolvingService computingAgentResolvingService, IFileUtils fileUtils)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computingAgentResolvingService = computingAgentResolvingService;
            this.fileUtils = fileUtils;
        }

        /// <summary>
        /// Both the bare route and the catch-all "{*path}" route reach this action, so a request
        /// with no path lists the public folder root and nested paths keep their slashes.
        /// </summary>
        [HttpGet]
        [HttpGet("{*path}")]
        [AllowNoLicenceAccess]
        public async Task<IActionResult> GetList(string path)
        {
            var space = _currentContext.Space;
            var isAccessAuthorized = (await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), FilesOperations.FilesList)).Succeeded;

            // Listing permission is checked before the agent is resolved, so a refused caller gets
            // a challenge without any file-system access.
            if (!isAccessAuthorized)
                return Challenge(_currentContext, "Accessing to this resource is forbidden");

            // A refusal here does not stop the request; the result's Succeeded flag is only passed
            // to BrowseDirectoryAsync to decide whether hidden entries come back.
            var isHiddenAuthorized = (await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), FilesOperations.SeeHiddenFilesAndFolders));


            var agent = _computingAgentResolvingService.ResolveAgent(space);

            try
            {
                var physicalPath = await agent.FileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, path);
                // A null mapping and a missing folder both give the same not-found response,
                // before any drive or directory data is read.
                if (physicalPath == null || !await agent.FileSystem.DirectoryExistsAsync(physicalPath))
                {
                    return ErrorResponseBuilder.NotFound("Folder not found");
                }

                // Both paths go through one call and come back in input order, so the prefix
                // removed below is measured against the space folder in the same form as the
                // requested folder.
                var paths = await agent.FileSystem.GetLongPathNamesAsync(new []{physicalPath, space.SpaceSettings.PublicFolder});
                var physicalPath2 = paths[0];
                var spaceFolderPath = paths[1];
                
                // Strips the space-folder prefix and splits the rest into folder names. With
                // public folder C:\Data\Pub and folder C:\Data\Pub\A\B, removing 11 characters
                // leaves \A\B, trimming gives A\B and the chain is A, B; at the root the chain is
                // empty.
                var folderChain = new List<string>(physicalPath2
                    .Remove(0, spaceFolderPath.Length)
                    .Trim(Path.DirectorySeparatorChar)
                    .Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries));

                var driveInfoMetadata = await agent.FileSystem.GetDriveMetadataAsync(physicalPath);
                var freeBytesAvailable = driveInfoMetadata.FreeBytesAvailable;

                var directoryInfo = await agent.FileSystem.BrowseDirectoryAsync(physicalPath, isHiddenAuthorized.Succeeded);

                var response = new SpaceBrowsingResponse
                {
                    IsCurrentFolderHidden = directoryInfo.IsCurrentFolderHidden,
                    Folders = directoryInfo.Folders.Select(x => new SpaceFolderItemDto
                        { Name = x.Name, LastModified = x.LastWriteTimeUtc, IsHidden = x.IsHidden }).OrderBy(x => x.Name).ToList(),
                    Files =
                        directoryInfo.Files.Where(x => !fileUtils.IsTemporaryFile(x.Name))
                            .Select(x => new SpaceFileItemDto
                            {
                                LastModified = x.LastWriteTimeUtc,
                                LastModifiedTimestamp = x.LastWriteTimeUtc.ToUnixTimestampMilliseconds(),
                                Name = x.Name,
                                Extension = x.Extension,
                                FileSizeBytes = x.Length,
                                IsHidden = x.IsHidden
                            })
                            .OrderBy(x => x.Name)
                            .ToList(),
                    FreeSpaceBytes = freeBytesAvailable,
                };

                // Each node's Path is the accumulated path with leading and trailing slashes, so
                // the chain A, B gives /A/ and then /A/B/; an empty chain leaves NavigationChain
                // empty.
                var chainNodes = new List<SpaceNavigationItem>();
                string? accumulated = null;
                foreach (var folderName in folderChain)
                {
                    var combined = accumulated != null ? accumulated + "/" + folderName : folderName;
                    var node = new SpaceNavigationItem { Name = folderName, Path = "/" + combined + "/" };
                    accumulated = combined;
                    chainNodes.Add(node);
                }
                response.NavigationChain = chainNodes;
                response.SpaceName=space.Name;
                response.SpaceTitle = "Public folder";
                response.WebFilesAccesMode = "FullAccess";
                
                return Ok(response);
            }
            catch (UnauthorizedAccessException)
            {
                // Catches run from specific to general, so an access error from any agent call
                // above is reported as forbidden rather than as a general error.
                return ErrorResponseBuilder.Forbidden("Access to this folder is denied.");
            }
            catch (DirectoryNotFoundException)
            {
                // Reports the requested path as the client sent it, not the mapped physical path.
                return ErrorResponseBuilder.NotFound($"Folder '{path}' not found");
            }
            catch (Exception ex)
            {
                // Any other failure returns only the exception message to the client.
                return ErrorResponseBuilder.GeneralError(ex.Message);
            }
        }
    }
}
