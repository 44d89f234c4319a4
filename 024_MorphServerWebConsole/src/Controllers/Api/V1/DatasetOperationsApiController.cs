/*
 * Accepts a multipart upload and appends its rows to an existing dataset file in a space's public
 * folder, with the work done by the computing agent that serves the space. AppendDataset
 * authorizes the caller and maps the route folder to a physical path on the agent's file system.
 * It then streams the single uploaded file into a temporary file beside the target. The streaming
 * callback reads the appendDatasetDto form section, builds the request and calls the agent over
 * RPC, passing its outcome back through a TaskCompletionSource. The request's cancellation token
 * is tied to a distributed job id, so an aborted request cancels the job on the agent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Morph.AgentContracts.Faults;
using Morph.CSContracts.Logging;
using Morph.Server.BusinessLogic.ComputingAgents.Models.DatasetOps;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.DatasetOperations;
using Morph.Server.Dto.V1.DatasetOperations;
using Morph.Server.Dto.V1.FileUpload;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.DtoBuilders.V1;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    [Route("api/v1/space/{spaceid}/datasetops")]
    public class DatasetOperationsApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IFileUtils _fileUtils;
        private readonly IEventBusPipe<SpaceFilesApiController> _eventBusPipe;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        public DatasetOperationsApiController(
            ICurrentContext currentContext, 
            IAuthorizationService authorizationService,
            IComputingAgentResolvingService computingAgentResolvingService,
            IFileUtils fileUtils,
            IEventBusPipe<SpaceFilesApiController> eventBusPipe)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computingAgentResolvingService = computingAgentResolvingService;
            _fileUtils = fileUtils;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// The catch-all {*serverFolder} lets the folder contain slashes, so a request to
        /// append/data/sales binds serverFolder to 'data/sales'.
        /// </summary>
        [HttpPost("append/{*serverFolder}")]
        [DisableRequestSizeLimit]
        [TypeFilter(typeof(ApiFileOpsErrorFilterAttribute))]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> AppendDataset(
            string serverFolder,
            CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            var authorized = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,
                new SpaceResource(space), FilesOperations.FileUpload, cancellationToken);
            if (!authorized.Succeeded)
                return Challenge(_currentContext, "Uploading to this space is forbidden");

            var agent = _computingAgentResolvingService.ResolveAgent(space);
            var fileSystem = agent.FileSystem;
            // Free space is read once, for the drive holding the public folder, before the upload
            // starts; the callback compares against this snapshot.
            var driveMetadata = await fileSystem.GetDriveMetadataAsync(space.SpaceSettings.PublicFolder, cancellationToken);
            var freeSpace = driveMetadata.FreeBytesAvailable;

            var destPhyFolderPath = await fileSystem.MapPathAsync(space.SpaceSettings.PublicFolder, serverFolder, cancellationToken);
            // The callback fills this in only once the upload's file name is known, so the error
            // log below shows an empty file segment if the failure happens earlier.
            var destPhyFileName = String.Empty;
            
            // This check runs before any bytes are read from the request, so a missing folder
            // returns NotFound without consuming the upload.
            if (!await fileSystem.DirectoryExistsAsync(destPhyFolderPath, cancellationToken))
                return ErrorResponseBuilder.NotFound($"Folder '{serverFolder}' not found");

            try
            {
                // The response is produced inside the streaming callback, so it is handed back
                // through this source rather than through StreamSingleFile.
                var result = new TaskCompletionSource<IActionResult>();
                cancellationToken.ThrowIfCancellationRequested();

                var distributedJobId = Guid.NewGuid();
                // The same id is passed to AppendDatasetAsync, so cancelling the request token
                // cancels exactly that agent job; the registration is removed when the using block
                // ends.
                using (cancellationToken.Register(
                    () => { agent.AgentManagement.CancelDistributedJob(distributedJobId); }))
                {
                    await FileStreamingHelper.StreamSingleFile(Request, async (inputStream, filename, fileSize, contentType, metadata, form) =>
                    {
                        // The temporary file gets a generated name inside the destination folder,
                        // and the finally block deletes it on success and on failure alike.
                        var appendixFilePath = await fileSystem.PathCombineAsync(destPhyFolderPath, _fileUtils.GenerateTempFileName());

                        try
                        {
                            // Free bytes must be at least three times the declared size: a 200 MB
                            // upload needs 600 MB free. When the size is unknown the check is
                            // skipped.
                            if (fileSize.HasValue && freeSpace < (ulong) (fileSize.Value * 3))
                                throw new FileExistsException("Not enough free disk space");

                            // Only the file name part of the client-supplied name is kept, and the
                            // append target is that name inside the destination folder.
                            destPhyFileName = await fileSystem.PathGetFileNameAsync(filename);
                            var destFilePath = await fileSystem.PathCombineAsync(destPhyFolderPath, destPhyFileName);
                            // now that we know that the file appending can proceed, proceed
                        
                            await fileSystem.PushFileCreateStream(appendixFilePath, inputStream, cancellationToken);

                            // The upload is already on disk at this point; a missing DTO section
                            // yields GeneralError, and the finally block still removes the
                            // temporary file.
                            if (!form.TryGetDto<AppendDatasetDto>("appendDatasetDto",
                                out var appendDatasetDto))
                            {
                                result.SetResult(ErrorResponseBuilder.GeneralError("appendDatasetDto section not present"));
                                return;
                            }
                        
                            var appendDatasetRequest = DatasetOpsDtoBuilder.ToAppendDatasetRequest(
                                destFilePath, appendixFilePath, appendDatasetDto);

                            // Runs the append on the agent under distributedJobId; its warnings
                            // are returned to the client in the 200 response.
                            var communicationResult = await agent.RpcServices.AppendDatasetAsync(appendDatasetRequest, distributedJobId);
                        
                            result.SetResult(Ok(
                                new AppendDatasetResponseDto()
                                {
                                    Warnings = communicationResult.Warnings
                                }));
                        }
                        finally
                        {
                            if (await fileSystem.FileExistsAsync(appendixFilePath))
                                await fileSystem.FileDeleteAsync(appendixFilePath);
                        }
                    });

                    // Task.Delay(-1, token) completes only when the token is cancelled, so the
                    // wait ends either with the callback's result or with cancellation, which is
                    // turned into OperationCanceledException.
                    var task = await Task.WhenAny(result.Task, Task.Delay(-1, cancellationToken));
                    if (task == result.Task)
                        return await result.Task;
                    throw new OperationCanceledException();
                }
            }
            catch (Exception ex)
            {
                // Failures caused by a cancelled request are not logged; every exception is
                // rethrown either way.
                if (!cancellationToken.IsCancellationRequested)
                {
                    // The logged path is the space name, folder and file name joined and then
                    // URL-decoded.
                    _eventBusPipe.LogException(ex, 
                        $"Failed to append to /{HttpUtility.UrlDecode(UrlBuilderHelper.JoinUrl(space.Name, serverFolder, destPhyFileName))}");
                }
                
                throw;
            }
        }
    }
}
