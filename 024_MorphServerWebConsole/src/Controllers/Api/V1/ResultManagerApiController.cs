/*
 * Serves computation results for the space in the route: downloading a result, reading its
 * metadata, and saving it as a file in the space's Public Folder. Each action first authorizes the
 * initiator against the space, and the result service looks results up by id and the space's
 * normalized name. Saving resolves the computing agent's file system for the space and checks the
 * target folder and file name. It then converts the result through ComputationResultConverter and
 * writes it as a temp file that is moved into place. Result objects are disposed when the response
 * completes or when the save method exits.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.UsageTracker;
using Morph.Server.Dto.V1.DatasetOperations;
using Morph.Server.Dto.V1.Results;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Computing results
    /// </summary>
    [TrackRecentSection(TrackedFeature.Datasets)]
    [Route("api/v1/space/{spaceid}/result")]
    public class ResultManagerApiController : FeatureBaseApiController
    {
        /// <summary>
        /// All four dependencies are injected by the constructor and never reassigned.
        /// </summary>
        private readonly IResultManagerService _resultManagerService;
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;

        public ResultManagerApiController(IResultManagerService resultManagerService, ICurrentContext currentContext, IAuthorizationService authorizationService, IComputingAgentResolvingService computingAgentResolvingService)
        {
            _resultManagerService = resultManagerService;
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _computingAgentResolvingService = computingAgentResolvingService;
        }

        /// <summary>
        /// Gets the computed result
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetResult([Required(AllowEmptyStrings = false)] string id, CancellationToken token)
        {
            // Downloading needs the CatalogItemsList permission on the current space.
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,new SpaceResource(_currentContext.Space),CatalogOperations.CatalogItemsList,token);

            if(!authResult.Succeeded)
                return Challenge(_currentContext, "Getting result dataset for current space is forbidden.");

            var sanitizedSpaceName = _currentContext.Space.NameNormalized;
            var it = await _resultManagerService.GetResult(_currentContext.InitiatorContext,id,sanitizedSpaceName,token);
            // The result is disposed after the response completes, so its stream stays open while
            // the FileResult writes it out.
            Response.RegisterForDispose(it);

            // Disposal is registered before this check, so a not-found result is also disposed.
            if (it.IsNotFound) return ErrorResponseBuilder.NotFound("Specified result Id was not found");

            // A null DefaultFileName becomes "Untitled" in the download name.
            var stream = File(it.ResultStream, "application/octet-stream", it.DefaultFileName ?? "Untitled");
            // Content-Length comes from EstimatedSize, not from measuring the stream.
            Response.ContentLength = it.EstimatedSize;
            
            // The ETag header is set only when the result has a non-blank Etag.
            if (!string.IsNullOrWhiteSpace(it.Etag))
            Response.Headers.ETag = it.Etag;

            return stream;
        }

        /// <summary>
        /// Gets the computation result metadata
        /// </summary>
        [HttpGet("{id}/metadata")]
        public async Task<IActionResult> GetMetadata([Required(AllowEmptyStrings = false)] string id, CancellationToken token)
        {
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext,new SpaceResource(_currentContext.Space),CatalogOperations.CatalogItemsList,token);

            if(!authResult.Succeeded)
                return Challenge(_currentContext, "Getting result metadata for current space is forbidden.");

            var sanitizedSpaceName = _currentContext.Space.NameNormalized;
            // Metadata lookup is synchronous and does not use the token. A null return means the
            // id is unknown in this space.
            var metaData = _resultManagerService.GetMetadata(id, sanitizedSpaceName);

            if (metaData is null) return ErrorResponseBuilder.NotFound("Specified result Id was not found");

            return Ok(new ResultMetadataDto()
            {
                ChildResultId = metaData.ChildResultId
            });
        }

        /// <summary>
        /// Save a computation result into a Public Folder file.
        /// </summary>
        /// <remarks>
        /// Converts the computation result to the requested format and saves
        /// it under the current space's Public Folder.
        /// </remarks>
        [HttpPost("{id}/save-to-public-folder")]
        public async Task<IActionResult> SaveToPublicFolder(
            [Required(AllowEmptyStrings = false)] string id,
            [FromBody] SaveResultToPublicFolderRequestDto request,
            CancellationToken token)
        {
            var space = _currentContext.Space;

            // Saving needs the OpenQuerybookAndRunQueries permission, not the catalog permission
            // used for reading.
            var authResult = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FSLogic.Authorization.Operations.QuerybookOperations.OpenQuerybookAndRunQueries, token);

            if (!authResult.Succeeded)
                return Challenge(_currentContext, "Saving to this space's files is forbidden.");

            // A missing body and a blank or whitespace name both fail here. Because of that,
            // request is known to be non-null below.
            var fileName = request?.FileName?.Trim();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                ModelState.AddModelError(nameof(request.FileName), "File name is required.");
                return ErrorResponseBuilder.BadArguments(ModelState);
            }

            var fileSystem = _computingAgentResolvingService.ResolveAgent(space).FileSystem;
            var publicFolderLogicalPath = space.SpaceSettings.PublicFolder;

            // A null Folder means the Public Folder root itself.
            var folderLogicalPath = request.Folder ?? string.Empty;
            var folderPhysicalPath = await fileSystem.MapPathAsync(publicFolderLogicalPath, folderLogicalPath, token);

            // The folder must already exist. This action never creates folders.
            if (!await fileSystem.DirectoryExistsAsync(folderPhysicalPath, token))
                return ErrorResponseBuilder.NotFound($"Folder '{request.Folder}' not found");

            var (outputFormat, extension) = ResolveFormat(request.Format);

            // The name is normalized by the agent before the extension check, so the check applies
            // to the final name.
            fileName = await fileSystem.PathGetFileNameAsync(fileName, token);
            // The comparison ignores case. For example, "report.CSV" with the Csv format stays as
            // it is, while "report" becomes "report.csv".
            if (!fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                fileName += extension;

            var targetPhysicalPath = await fileSystem.PathCombineAsync(folderPhysicalPath, fileName, token);

            // The conflict check runs before the result is fetched, so a refused overwrite costs
            // no conversion.
            if (await fileSystem.FileExistsAsync(targetPhysicalPath, token) && !request.Overwrite)
                return ErrorResponseBuilder.Conflict($"File '{fileName}' already exists. Pass overwrite=true to replace it.");

            var sanitizedSpaceName = space.NameNormalized;
            // The using declaration disposes the result when the method exits, after conversion
            // and writing.
            using var result = await _resultManagerService.GetResult(_currentContext.InitiatorContext, id, sanitizedSpaceName, token);
            if (result.IsNotFound) return ErrorResponseBuilder.NotFound("Specified result Id was not found");

            using var converter = new ComputationResultConverter(result, outputFormat, null);
            var contentStream = await converter.ConvertGetResultStream(token);
            // The converter hands out a stream of its own (over its temp file), which the caller disposes
            bool ownsContentStream = converter.CallerMustDisposeStream;

            // Stream the payload to a temp file on the agent, then move it into place;
            // the temp file is removed if anything fails midway
            var tempPhysicalPath = await fileSystem.PathCombineAsync(folderPhysicalPath,$"{Guid.NewGuid():N}.tmp",token);

            try
            {
                await fileSystem.PushFileCreateStream(tempPhysicalPath,contentStream, token);
                // Any existing target is deleted just before the move, which is reached only when
                // Overwrite was true or the file did not exist at the earlier check.
                if (await fileSystem.FileExistsAsync(targetPhysicalPath, token))
                    await fileSystem.FileDeleteAsync(targetPhysicalPath, token);
                await fileSystem.FileMoveAsync(tempPhysicalPath, targetPhysicalPath, token);
            }
            catch
            {
                // Cleanup uses CancellationToken.None so the temp file is still removed when the
                // request token was the cause of the failure.
                if (await fileSystem.FileExistsAsync(tempPhysicalPath, CancellationToken.None))
                    await fileSystem.FileDeleteAsync(tempPhysicalPath, CancellationToken.None);
                throw;
            }
            finally
            {
                // The stream is disposed only when the converter handed ownership to the caller.
                if(ownsContentStream) await contentStream.DisposeAsync();
            }

            // The returned path is relative to the Public Folder. For example, Folder "reports/"
            // and "a.csv" give "reports/a.csv".
            var relativePath = string.IsNullOrEmpty(request.Folder)
                ? fileName
                : $"{request.Folder.TrimEnd('/')}/{fileName}";

            return Ok(new{path = relativePath});
        }

        /// <summary>
        /// Maps the requested format to the converter format and the file extension. Any value not
        /// listed falls back to AsIs with ".dset".
        /// </summary>
        private static (ComputationResultConverter.OutputFormat format, string extension) ResolveFormat(ResultFileFormatDto format)
        {
            return format switch
            {
                ResultFileFormatDto.Excel => (ComputationResultConverter.OutputFormat.Excel, ".xlsx"),
                ResultFileFormatDto.Csv => (ComputationResultConverter.OutputFormat.CSV, ".csv"),
                ResultFileFormatDto.Tableau => (ComputationResultConverter.OutputFormat.Tableau, ".hyper"),
                ResultFileFormatDto.Qvd => (ComputationResultConverter.OutputFormat.Qvd, ".qvd"),
                _ => (ComputationResultConverter.OutputFormat.AsIs, ".dset")
            };
        }
    }
}
