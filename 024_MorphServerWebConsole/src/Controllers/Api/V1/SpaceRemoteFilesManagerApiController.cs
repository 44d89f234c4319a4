/*
 * Exposes remote file-manager operations for one space over HTTP: listing connectors and
 * partitions, browsing folders, downloading, uploading, renaming and deleting files, and creating,
 * renaming and deleting folders. Each action first authorizes the caller against the current space
 * for RemoteFilesOperations.AccessRemoteLocations and returns a Challenge with an action-specific
 * message if that fails. Next it turns the shared query parameters and the space into a session
 * context through FileManagerDtoMapper. It then hands off to helpers inherited from
 * FileManagerBaseApiController, which work through the IFileManagerService passed to the base
 * constructor. Uploads share one private routine, and the upload actions differ only in the
 * conflict policy they pass.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.FileManager;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.ApiExceptionHandlers;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Morph.Server.WebConsole.Filters;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Every route sits under the space-scoped prefix, so each URL carries a spaceid segment. The
    /// class is also tagged for FileManager usage tracking and set up with
    /// FileManagerApiErrorExceptionHandler and the given error preamble.
    /// </summary>
    [Route("api/v1/space/{spaceid}/filemanager")]
    [TrackRecentSection(TrackedFeature.FileManager)]
    [ApiErrorHandlingConfiguration(ErrorPreamble = "File Manager error",
        ExceptionHandlerType = typeof(FileManagerApiErrorExceptionHandler))]
    public class SpaceRemoteFilesManagerApiController : FileManagerBaseApiController
    {
        /// <summary>
        /// Event pipe typed to this controller, supplied by dependency injection.
        /// </summary>
        private readonly IEventBusPipe<SpaceRemoteFilesManagerApiController> _eventBusPipe;

        /// <summary>
        /// Used by every action for the same check: the initiator against a SpaceResource wrapping
        /// the current space, with the single operation AccessRemoteLocations. Reads and writes are
        /// not told apart.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;

        /// <summary>
        /// The file manager service goes to the base class and is reached there through
        /// FileManagerService. This class keeps only the event pipe and the authorization service.
        /// </summary>
        public SpaceRemoteFilesManagerApiController(
            IEventBusPipe<SpaceRemoteFilesManagerApiController> eventHelper,
            IAuthorizationService authorizationService,
            IFileManagerService fileManagerService)
            : base(fileManagerService)
        {
            _eventBusPipe = eventHelper;
            _authorizationService = authorizationService;
        }


        [HttpGet("connectors")]
        public async Task<IActionResult> GetConnectors(CancellationToken cancellationToken)
        {
            // The space is taken from CurrentContext, not from the spaceid route value, and the
            // same instance is used for both the authorization check and the service call.
            var space = CurrentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Listing connectors from this space is forbidden");

            // Connector listing needs only the space. Unlike the file and folder actions, it
            // builds no session context from CommonParametersDto.
            var connectors = await FileManagerService.GetConnectorsListAsync(space, cancellationToken);

            var dto = Morph.Server.WebConsole.DtoBuilders.V1.FileManagerDtoBuilder.ToConnectorsListDto(connectors);
            return Ok(dto);
        }

        /// <summary>
        /// Same authorization as GetConnectors. The connector query value is not marked Required,
        /// so it reaches GetPartitionsAsync unchanged, null included.
        /// </summary>
        [HttpGet("connectors/partitions")]
        public async Task<IActionResult> GetConnectorPartitions([FromQuery] string connector, CancellationToken cancellationToken)
        {
            var space = CurrentContext.Space;

            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Listing connector partitions from this space is forbidden");

            var partitions = await FileManagerService.GetPartitionsAsync(space, connector, cancellationToken);

            var dto = Morph.Server.WebConsole.DtoBuilders.V1.FileManagerDtoBuilder.ToPartitionsListDto(partitions);
            return Ok(dto);
        }

        [HttpGet("folders/browse")]
        public async Task<IActionResult> BrowseFolder([FromQuery, Required] CommonParametersDto commonParameters, [FromQuery] string folderPath, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Listing files from this space is forbidden");

            // An omitted folderPath is passed on as an empty string, never null, so
            // BrowseFolderCore always gets a non-null path.
            if (folderPath == null)
                folderPath = string.Empty;

            // The session context combines the current space with the connector, partition and tab
            // values from CommonParametersDto. Every action from here on builds it the same way
            // before delegating.
            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // Passes false as the third argument of BrowseFolderCore. The resulting DTO is
            // returned with 200 OK.
            var dto = await BrowseFolderCore(sessionContext, folderPath, false, cancellationToken);
            return Ok(dto);
        }


        [HttpGet("files")]
        public async Task<IActionResult> DownloadFile([FromQuery, Required] CommonParametersDto commonParameters, [FromQuery] string parentFolderPath, [FromQuery, Required] string fileName, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Downloading files from this space is forbidden");

            // A missing parentFolderPath becomes an empty string, as in BrowseFolder. fileName is
            // required by model validation.
            if (parentFolderPath == null)
                parentFolderPath = string.Empty;

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // The base. qualifier calls the inherited helper that takes a session context, not
            // this action with the same name. That helper produces the response itself.
            return await base.DownloadFile(sessionContext, parentFolderPath, fileName, cancellationToken);
        }

        /// <summary>
        /// DisableRequestSizeLimit removes the request body size limit for uploads. Form value
        /// model binding is also switched off on this action, and the body is left for
        /// UploadFileCore to read.
        /// </summary>
        [HttpPost("files")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public Task<IActionResult> StoreFile([FromQuery, Required] CommonParametersDto commonParameters, [FromQuery] string parentFolderPath, CancellationToken cancellationToken)
        {
            // POST uploads use the Rename policy when a file with the same name already exists.
            return SaveFile(commonParameters, parentFolderPath, OnUploadedFileExists.Rename, cancellationToken);
        }

        [HttpPut("files")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public Task<IActionResult> ReplaceFile([FromQuery, Required] CommonParametersDto commonParameters, [FromQuery] string parentFolderPath, CancellationToken cancellationToken)
        {
            // PUT uploads use the Overwrite policy, so the only difference from StoreFile is the
            // conflict handling passed to SaveFile.
            return SaveFile(commonParameters, parentFolderPath, OnUploadedFileExists.Overwrite, cancellationToken);
        }

        /// <summary>
        /// Shared upload body for StoreFile and ReplaceFile. It authorizes, normalizes the parent
        /// path, stores the file through UploadFileCore, then answers 201 Created pointing at the
        /// DownloadFile action.
        /// </summary>
        [NonAction]
        private async Task<IActionResult> SaveFile(CommonParametersDto commonParameters, string parentFolderPath, OnUploadedFileExists onUploadedFileExists, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Uploading files to this space is forbidden");

            if (parentFolderPath == null)
                parentFolderPath = string.Empty;

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // UploadFileCore returns the stored file's name, and that name, not any name from the
            // request, goes into the Location route values below.
            var fileName = await UploadFileCore(sessionContext, parentFolderPath, onUploadedFileExists, cancellationToken);
            // Builds the Location from the DownloadFile route. spaceid fills the route segment,
            // and the other values are emitted as query parameters. TabId.Value throws
            // InvalidOperationException if TabId is null, so an upload needs a tab id. The
            // response body is null.
            return CreatedAtAction("DownloadFile",
                new
                {
                    spaceid = CurrentContext.Space.NameNormalized,
                    tabId = commonParameters.TabId.Value,
                    connector = commonParameters.ConnectorName,
                    partition = commonParameters.PartitionName,
                    parentFolderPath = parentFolderPath,
                    fileName = fileName
                },
                null);
        }


        [HttpPost("files/rename")]
        public async Task<IActionResult> RenameFile([FromQuery, Required] CommonParametersDto commonParameters, [FromBody] FileRenameRequestDto request, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Renaming files in this space is forbidden");

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // With no base. qualifier, this still resolves to the inherited RenameFile overload,
            // because its argument list (session context, folder path, name, new name) differs
            // from this action's. Folder path and names come from the JSON body.
            return await RenameFile(sessionContext, request.FolderPath, request.Name, request.NewName, cancellationToken);
        }

        [HttpDelete("files")]
        public async Task<IActionResult> DeleteFile([FromQuery, Required] CommonParametersDto commonParameters, [FromQuery, Required] string filePath, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Deleting files in this space is forbidden");

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // The file is named by a single required filePath rather than folder plus name, and
            // the base helper produces the response.
            return await base.DeleteFile(sessionContext, filePath, cancellationToken);
        }

        [HttpPost("folders")]
        public async Task<IActionResult> CreateFolder([FromQuery, Required] CommonParametersDto commonParameters, [FromBody] CreateFolderRequestDto request, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Creating folders in this space is forbidden");

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // Parent path and new folder name come from the request body. Unlike the file actions,
            // a null path is not replaced with an empty string here.
            return await CreateFolder(sessionContext, request.ParentFolderPath, request.NewFolderName, cancellationToken);
        }

        [HttpPost("folders/rename")]
        public async Task<IActionResult> RenameFolder([FromQuery, Required] CommonParametersDto commonParameters, [FromBody] RenameFolderRequestDto request, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
               new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Renaming folders in this space is forbidden");

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // Renames within ParentFolderPath from OldFolderName to NewFolderName through the
            // inherited helper.
            return await RenameFolder(sessionContext, request.ParentFolderPath, request.OldFolderName, request.NewFolderName, cancellationToken);
        }

        /// <summary>
        /// Folder deletion uses POST to folders/delete with a JSON body carrying the path, not
        /// DELETE with a query parameter as file deletion does.
        /// </summary>
        [HttpPost("folders/delete")]
        public async Task<IActionResult> DeleteFolder([FromQuery, Required] CommonParametersDto commonParameters, [FromBody] DeleteFolderRequestDto request, CancellationToken cancellationToken)
        {
            var authorizationResult = await _authorizationService.AuthorizeAsync(CurrentContext.InitiatorContext,
                new SpaceResource(CurrentContext.Space), RemoteFilesOperations.AccessRemoteLocations, cancellationToken);
            if (!authorizationResult.IsSuccess)
                return Challenge(CurrentContext, "Deleting folders in this space is forbidden");

            var sessionContext = DtoBuilders.V1.FileManagerDtoMapper.ToFileManagerSessionContext(CurrentContext.Space, commonParameters);

            // The base. qualifier picks the inherited DeleteFolder taking a session context and a
            // folder path, not this action.
            return await base.DeleteFolder(sessionContext, request.FolderPath, cancellationToken);
        }
    }
}
