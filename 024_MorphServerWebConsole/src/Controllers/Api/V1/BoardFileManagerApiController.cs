/*
 * Exposes the file manager of one board section over HTTP: browse, download, upload, replace and
 * rename files, delete files, and create, rename and delete folders. Every action first calls
 * ResolveSection. That method loads the board and picks the FileManagerSection by id. It then
 * checks the Files feature and the action's permissions, and builds a session context plus a path
 * validator for either the public folder or a connector-backed remote location. If that result
 * carries an Error, the action returns it unchanged. Otherwise the client-supplied path is
 * resolved against the section's folder path through FileManagerPathClamp, and the inherited core
 * method does the work.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.BusinessLogic.Boards;
using Morph.Server.BusinessLogic.Boards.FileManager;
using Morph.Server.Dto.V1.FileManager;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Controllers;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using System.ComponentModel.DataAnnotations;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Every route nests under one board section. Because of the :guid constraints, a non-GUID
    /// boardId or sectionId matches no action rather than reaching ResolveSection. Each action also
    /// requires tabId in the query, and that value goes into the session key.
    /// </summary>
    [Route("api/v1/space/{spaceid}/boards/item/{boardId:guid}/sections/{sectionId:guid}/file-manager")]
    [ApiErrorHandlingConfiguration(ErrorPreamble = "File Manager error", ExceptionHandlerType = typeof(FileManagerApiErrorExceptionHandler))]
    public class BoardFileManagerApiController : FileManagerBaseApiController
    {
        /// <summary>
        /// Used for each action's permission check and, in BrowseFolder, for a separate
        /// hidden-files check. Both are evaluated for the current initiator against a SpaceResource
        /// of the current space.
        /// </summary>
        private readonly IAuthorizationService FileAuthorizationService;
        private readonly ISpaceBoardsService SpaceBoardsService;
        /// <summary>
        /// Only the remote-location branch uses this, to find the section's connector by its name.
        /// </summary>
        private readonly IFileManagerServiceFactory FileManagerServiceFactory;

        /// <summary>
        /// The plain file manager service goes to the base class, which supplies the core browse,
        /// download, upload, rename, create and delete helpers called below.
        /// </summary>
        public BoardFileManagerApiController(
            IAuthorizationService authorizationService,
            ISpaceBoardsService boardsService,
            IFileManagerService fileManagerService,
            IFileManagerServiceFactory fileManagerServiceFactory)
            : base(fileManagerService)
        {
            FileAuthorizationService = authorizationService;
            SpaceBoardsService = boardsService;
            FileManagerServiceFactory = fileManagerServiceFactory;
        }

        [HttpGet("folders/browse")]
        public async Task<IActionResult> BrowseFolder(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromQuery] string folderPath, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FilesList, cancellationToken);
            if (result.Error != null) return result.Error;

            // Seeing hidden entries is a separate permission. Its failure does not reject the
            // request; only its Succeeded flag is handed to BrowseFolderCore.
            var seeHiddenAuth = await FileAuthorizationService.AuthorizeAsync(CurrentContext.InitiatorContext, new SpaceResource(CurrentContext.Space), FilesOperations.SeeHiddenFilesAndFolders, cancellationToken);
            // The base for resolution is the section's own FolderPath, and folderPath from the
            // query is passed as given, even when absent.
            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, folderPath);
            var response = await BrowseFolderCore(result.Context, relativePath, seeHiddenAuth.Succeeded, cancellationToken);
            // The navigation chain returned by the core goes back through ClampNavigationChain
            // with the same validator and section folder. This way the breadcrumbs are handled
            // against the same root as the request path.
            response.NavigationChain = FileManagerPathClamp.ClampNavigationChain(result.Validator, result.FolderPath, response.NavigationChain);
            return Ok(response);
        }

        [HttpGet("files")]
        [AuthenticateByCookie]
        public async Task<IActionResult> DownloadFile(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromQuery] string parentFolderPath, [FromQuery][Required] string fileName, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FileDownload, cancellationToken);
            if (result.Error != null) return result.Error;

            // parentFolderPath is optional here, while fileName is required and is passed
            // separately from the resolved folder.
            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, parentFolderPath);
            return await DownloadFile(result.Context, relativePath, fileName, cancellationToken);
        }

        [HttpPost("files")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public Task<IActionResult> StoreFile(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromQuery] string parentFolderPath, CancellationToken cancellationToken)
        {
            // POST passes KeepBoth and PUT passes Overwrite; apart from that conflict policy the
            // two uploads share SaveFile and behave the same.
            return SaveFile(boardId, sectionId, tabId, parentFolderPath, OnUploadedFileExists.KeepBoth, cancellationToken);
        }

        /// <summary>
        /// DisableRequestSizeLimit lifts the server's request body cap for this action, as it does
        /// for StoreFile.
        /// </summary>
        [HttpPut("files")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public Task<IActionResult> ReplaceFile(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromQuery] string parentFolderPath, CancellationToken cancellationToken)
        {
            return SaveFile(boardId, sectionId, tabId, parentFolderPath, OnUploadedFileExists.Overwrite, cancellationToken);
        }

        [NonAction]
        private async Task<IActionResult> SaveFile(Guid boardId, Guid sectionId, Guid tabId, string parentFolderPath, OnUploadedFileExists onUploadedFileExists, CancellationToken cancellationToken)
        {
            // Both upload verbs are checked against the same FileUpload permission.
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FileUpload, cancellationToken);
            if (result.Error != null) return result.Error;

            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, parentFolderPath);
            // The returned name, not one from the request, is what the Location header points at,
            // because the core decides the stored name.
            var fileName = await UploadFileCore(result.Context, relativePath, onUploadedFileExists, cancellationToken);

            // Responds 201 with a Location for DownloadFile and no body. The route values carry
            // the client's original parentFolderPath rather than relativePath, because
            // DownloadFile resolves that path against the section folder again.
            return CreatedAtAction("DownloadFile", new {
                spaceId = CurrentContext.Space.NameNormalized,
                boardId = boardId,
                sectionId = sectionId,
                tabId = tabId,
                parentFolderPath = parentFolderPath,
                fileName = fileName
            }, null);
        }

        [HttpPost("files/rename")]
        public async Task<IActionResult> RenameFile(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromBody] FileRenameRequestDto request, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FileRename, cancellationToken);
            if (result.Error != null) return result.Error;

            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, request.FolderPath);
            // request.FolderPath locates the containing folder, while Name and NewName are plain
            // names inside it.
            return await RenameFile(result.Context, relativePath, request.Name, request.NewName, cancellationToken);
        }

        [HttpDelete("files")]
        public async Task<IActionResult> DeleteFile(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromQuery][Required] string filePath, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FileDeletion, cancellationToken);
            if (result.Error != null) return result.Error;

            // filePath names the file itself, so the whole path is resolved, not just a parent
            // folder.
            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, filePath);
            return await DeleteFile(result.Context, relativePath, cancellationToken);
        }

        [HttpPost("folders")]
        public async Task<IActionResult> CreateFolder(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromBody] CreateFolderRequestDto request, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FolderCreate, cancellationToken);
            if (result.Error != null) return result.Error;

            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, request.ParentFolderPath);
            return await CreateFolder(result.Context, relativePath, request.NewFolderName, cancellationToken);
        }

        [HttpPost("folders/rename")]
        public async Task<IActionResult> RenameFolder(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromBody] RenameFolderRequestDto request, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FolderRename, cancellationToken);
            if (result.Error != null) return result.Error;

            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.FolderPath, request.ParentFolderPath);
            return await RenameFolder(result.Context, relativePath, request.OldFolderName, request.NewFolderName, cancellationToken);
        }

        [HttpPost("folders/delete")]
        public async Task<IActionResult> DeleteFolder(Guid boardId, Guid sectionId, [FromQuery][Required] Guid tabId, [FromBody] DeleteFolderRequestDto request, CancellationToken cancellationToken)
        {
            var result = await ResolveSection(boardId, sectionId, tabId, FilesOperations.FolderDeletion, cancellationToken);
            if (result.Error != null) return result.Error;

            // result.Section.FolderPath is the same value that result.FolderPath returns
            // elsewhere. request.FolderPath is the folder being deleted.
            var relativePath = FileManagerPathClamp.ResolveRelativePath(result.Validator, result.Section.FolderPath, request.FolderPath);
            return await DeleteFolder(result.Context, relativePath, cancellationToken);
        }

        /// <summary>
        /// The steps run in a fixed order: board lookup, section match, permission checks, then
        /// session building. A missing board or section therefore gives 404 before any permission
        /// is evaluated, and a denied request never builds a connector session.
        /// </summary>
        [NonAction]
        private async Task<ResolveSectionResult> ResolveSection(
            Guid boardId,
            Guid sectionId,
            Guid tabId,
            IAuthorizationRequirement[] permissions,
            CancellationToken cancellationToken)
        {
            var space = CurrentContext.Space;
            var board = await SpaceBoardsService.GetBoard(space, boardId, CurrentContext.InitiatorContext, cancellationToken);
            // A null board, null Sections, no section with this id, or a matching section that is
            // not a FileManagerSection all fall through the null-conditional chain and type
            // pattern to 404.
            if (board?.Sections?.FirstOrDefault(s => s.Id == sectionId) is not FileManagerSection section)
                return new ResolveSectionResult(NotFound("FileManager board or section not found"));

            var authError = await CheckFilePermissionAsync(section, permissions, cancellationToken);
            if (authError != null)
                return new ResolveSectionResult(authError);

            // Exceptions thrown while building the session, such as for an unknown source or an
            // unsupported connector, are not turned into an Error result here.
            var (sessionContext, validator) = BuildSessionContext(space, tabId, sectionId, section);

            return new ResolveSectionResult(section, sessionContext, validator);
        }

        /// <summary>
        /// Returns null when access is allowed and otherwise the response to send. The checks run
        /// in order: the Files feature flag (403), then the action's permissions, then
        /// AccessRemoteLocations for remote sections only; public-folder sections skip the third
        /// check.
        /// </summary>
        [NonAction]
        private async Task<IActionResult?> CheckFilePermissionAsync(FileManagerSection section, IAuthorizationRequirement[] permissions, CancellationToken cancellationToken)
        {
            if (!CurrentContext.Space.SpaceFeatures.WebFiles.IsEnabled)
                return ErrorResponseBuilder.Forbidden("Files feature is disabled.");

            var spaceResource = new SpaceResource(CurrentContext.Space);

            // The whole permissions array is authorized in one call. For example, POST and PUT
            // uploads both pass FilesOperations.FileUpload.
            var authResult = await FileAuthorizationService.AuthorizeAsync(CurrentContext.InitiatorContext, spaceResource, permissions, cancellationToken);
            if (!authResult.Succeeded)
                return AuthorizationChallengeResponse(CurrentContext, authResult, "Access to board file manager is forbidden");

            // Remote -> also requires AccessRemoteLocations
            if (section.Source == FileManagerSectionSource.RemoteLocation)
            {
                var remoteAuth = await FileAuthorizationService.AuthorizeAsync(CurrentContext.InitiatorContext, spaceResource, RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
                if (!remoteAuth.Succeeded)
                    return AuthorizationChallengeResponse(CurrentContext, remoteAuth, "Access to remote file locations is forbidden");
            }

            return null;
        }

        /// <summary>
        /// The section's Source selects the backing store. Any value other than PublicFolder or
        /// RemoteLocation throws InvalidOperationException instead of producing a result.
        /// </summary>
        [NonAction]
        private (FileManagerSessionContext Context, IPathValidator Validator) BuildSessionContext(IServerSpace space, Guid tabId, Guid sectionId, FileManagerSection section)
        {
            return section.Source switch
            {
                FileManagerSectionSource.PublicFolder => BuildLocalSessionContext(space, tabId, sectionId),
                FileManagerSectionSource.RemoteLocation => BuildRemoteSessionContext(space, tabId, sectionId, section),
                _ => throw new InvalidOperationException($"Unknown file manager section source: {section.Source}")
            };
        }

        /// <summary>
        /// Public-folder sessions are keyed by tab and section only and always use
        /// PublicFolderPathValidator, so this helper needs no instance state.
        /// </summary>
        [NonAction]
        private static (FileManagerSessionContext, IPathValidator) BuildLocalSessionContext(IServerSpace space, Guid tabId, Guid sectionId)
        {
            return (
                new FileManagerSessionContext(space, FileManagerSessionKey.ForPublicFolder(tabId, sectionId), new FileManagerLocationDescriptor.PublicFolder()),
                PublicFolderLocation.PublicFolderPathValidator
            );
        }

        [NonAction]
        private (FileManagerSessionContext, IPathValidator) BuildRemoteSessionContext(IServerSpace space, Guid tabId, Guid sectionId, FileManagerSection section)
        {
            // The connector comes from the section's ConnectorName within the current space.
            var connector = FileManagerServiceFactory.GetConnectorByNameOrThrow(space, section.ConnectorName);

            // If LocationTypeResolver finds no location type for the connector, the request fails
            // with InvalidOperationException.
            var locationType = LocationTypeResolver.GetMatchingLocationTypeFor(connector)
                ?? throw new InvalidOperationException($"Connector '{connector.Name}' is not supported by file manager.");

            return (
                new FileManagerSessionContext(space,
                    FileManagerSessionKey.ForBoardSection(tabId, sectionId, section.ConnectorName, section.PartitionName),
                    new FileManagerLocationDescriptor.ConnectorBased()),
                LocationPathValidatorResolver.Resolve(locationType)
            );
        }

        /// <summary>
        /// Has two shapes. On success, Section, Context and Validator are set and Error is null. On
        /// failure, built by the one-argument constructor, those three are null and Error is set.
        /// Callers test Error first.
        /// </summary>
        private record ResolveSectionResult(FileManagerSection Section, FileManagerSessionContext Context, IPathValidator Validator, IActionResult Error = null)
        {
            public ResolveSectionResult(IActionResult authError)
                : this(null, null, null, authError)
            {
            }

            /// <summary>
            /// The null-conditional yields null on the failure shape instead of throwing.
            /// </summary>
            public string FolderPath => Section?.FolderPath;
        }
    }
}
