/*
 * Serves downloads from the current request's space. Each action first authorizes the caller
 * against the space and returns a challenge if this fails. GetFile reads straight from the space's
 * public folder through the resolved computing agent. The two POST actions instead ask
 * IServerFileRetrieverService for a retrieval object and stream its result.
 * UnauthorizedAccessException maps to 403 in all three. DownloadCatalogStaticFile maps several
 * known exceptions to specific status codes. Other exceptions are logged and answered with a plain
 * "Error occurred" body.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.CSContracts;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Threading;

namespace Morph.Server.WebConsole.Controllers
{
    /// <summary>
    /// This filter runs before every action in this controller, which all read
    /// _currentContext.Space without a null check.
    /// </summary>
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public class FilesController : WebController
    {
        /// <summary>
        /// Used only to log exceptions, with the failing path or id in the message.
        /// </summary>
        private readonly IEventBusPipe<FilesController> _serviceEventHelper;
        private readonly ICurrentContext _currentContext;
        private readonly IComputingAgentResolvingService _computingAgentResolvingService;
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Used only to enqueue the download-started event in GetFile.
        /// </summary>
        private readonly IEventBusPipe<FilesController> _eventBusPipe;

        public FilesController(IEventBusPipe<FilesController> serviceEventHelper,
                               ICurrentContext currentContext,
                               IComputingAgentResolvingService computingAgentResolvingService, 
                               IAuthorizationService authorizationService,
                               IEventBusPipe<FilesController> eventBusPipe)
        {
            _serviceEventHelper = serviceEventHelper;
            _currentContext = currentContext;
            _computingAgentResolvingService = computingAgentResolvingService;
            _authorizationService = authorizationService;
            _eventBusPipe = eventBusPipe;
        }

        
        [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        public async Task<IActionResult> GetFile(string path, CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Needs FileDownload permission on the whole space, not on the single file; the second
            // tuple element is ignored.
            var (succeeded, _) = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.FileDownload, cancellationToken);
            if (!succeeded)
            {
                return Challenge();
            }

            var agent = _computingAgentResolvingService.ResolveAgent(space);

            try
            {
                var publicFolder = space.SpaceSettings.PublicFolder;
                // The requested path is resolved against the space's configured public folder.
                // CancellationToken.None means request cancellation does not stop this step.
                var rawPath = await agent.FileSystem
                                         .MapPathAsync(publicFolder, path, CancellationToken.None);
                
                var fileInfo = await agent.FileSystem.GetFileInfoAsync(rawPath);
                
                // A path that maps to no existing file gives 404 rather than the generic error
                // text.
                if (!fileInfo.Exists)
                    return NotFound();

                // The stream is opened outside the inner try, so the inner catch always has a
                // stream to dispose.
                var stream = fileInfo.OpenRead();

                try
                {
                    Response.RegisterForDispose(stream);
                    // Always sent as octet-stream with the file's own name, and LastWriteTimeUtc
                    // as last-modified; no entity tag is given.
                    var fileResult = File(stream, "application/octet-stream", fileInfo.Name, fileInfo.LastWriteTimeUtc, null);
                    // The length comes from the file info, so it matches the file on disk when it
                    // was opened.
                    Response.ContentLength = fileInfo.Length;

                    // Enqueued before the body is written, so the event means a download started,
                    // not that it finished.
                    _eventBusPipe.EnqueueEvent(new FileDownloadStartedEvent(_currentContext.InitiatorContext, _currentContext.Space, fileInfo.FullName));
                    
                    return fileResult;
                }
                catch
                {
                    stream.Dispose();
                    // If an exception is thrown BEFORE Response.RegisterForDispose, then we need to dispose the stream manually, 
                    // otherwise Response will dispose it, and if we dispose the stream, then we will get an ObjectDisposedException
                    throw;
                }
            }
            catch (UnauthorizedAccessException)
            {
                // File-system permission failures give 403 instead of the generic error text.
                return StatusCode(StatusCodes.Status403Forbidden);
            }
            catch (Exception ex)
            {
                // Logs the full exception server-side and returns only a fixed message to the
                // client.
                _serviceEventHelper.LogException(ex, $"Get file '{path}' failed");
                return Content("Error occurred");
            }
        }
        
        [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        [HttpPost]
        [Route("space/{spaceid}/files/downloadCatalogStaticFile")]
        public async Task<IActionResult> DownloadCatalogStaticFile(GetCatalogStaticFileDataModel model, [FromServices] IServerFileRetrieverService fileRetriever, CancellationToken token)
        {
            var space = _currentContext.Space;
            var (succeeded, _) = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), CatalogOperations.CatalogItemsList, token);
            if (!succeeded)
            {
                return Challenge();
            }
            
            try
            {
                var retrieval = await fileRetriever.GetCatalogItemFile(_currentContext.InitiatorContext, space, model.Id, model.TordaNixCatalogPath, model.TordaNixCatalogItemType, token);

                // Registered before GetResultStream, so the retrieval is disposed with the
                // response even if getting the stream throws.
                Response.RegisterForDispose(retrieval);

                // Content-Length is set only when the retriever knows it; otherwise the header is
                // left to the framework.
                if (retrieval.ContentLength.HasValue)
                {
                    Response.ContentLength = retrieval.ContentLength.Value;
                }

                var stream = await retrieval.GetResultStream(token);

                // The optional UTC write time becomes the last-modified value; without it, none is
                // sent.
                return File(stream, retrieval.ContentType, retrieval.FileName, retrieval.LastWriteTimeUtc.HasValue ? new DateTimeOffset(retrieval.LastWriteTimeUtc.Value) : null, null);
            }
            catch (ItemNotFoundException ex)
            {
                // Each known failure type maps to its own status code, with the exception message
                // as the body and a fixed text if the message is null.
                return StatusCode(StatusCodes.Status404NotFound, ex.Message ?? "Item not found");
            }
            catch (FileNotFoundException ex)
            {
                return StatusCode(StatusCodes.Status404NotFound, ex.Message ?? "File not found");
            }
            catch (InvalidDataException ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message ?? "File download failed");
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation, including cancellation through the request token, is reported as
                // 400.
                return StatusCode(StatusCodes.Status400BadRequest, ex.Message ?? "Operation canceled");
            }
            catch (FileTransferFailedException ex)
            {
                return StatusCode(StatusCodes.Status500InternalServerError, ex.Message ?? "File transfer failed");
            }
            catch (UnauthorizedAccessException)
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }
            catch (Exception ex)
            {
                // Exceptions not caught above are logged with the catalog item id and answered
                // with the fixed message.
                _serviceEventHelper.LogException(ex, $"Get catalog static file '{model.Id}' failed");
                return Content("Error occurred");
            }
        }
        
        [ServiceFilter(typeof(ForbidNoLicenseAttribute))]
        [ResponseCache(NoStore = true, Location = ResponseCacheLocation.None)]
        [HttpPost]
        [Route("space/{spaceid}/files/downloadFile")]
        public async Task<IActionResult> GetFileTracked(GetFileDataModel model, [FromServices] IServerFileRetrieverService fileRetriever, CancellationToken token)
        {
            var space = _currentContext.Space;
            var (succeeded, _) = await _authorizationService.AuthorizeAsync(_currentContext.InitiatorContext, new SpaceResource(space), FilesOperations.FileDownload, token);
            if (!succeeded)
            {
                return Challenge();
            }

            try
            {
                // The lookup runs with CancellationToken.None; only the later stream fetch
                // observes the request token.
                var retrieval = await fileRetriever.GetServerFile(_currentContext.InitiatorContext, space, model.Path, model.TordaNixCatalogPath, model.TordaNixCatalogItemType, CancellationToken.None);

                Response.RegisterForDispose(retrieval);

                if (retrieval.ContentLength.HasValue)
                {
                    Response.ContentLength = retrieval.ContentLength.Value;
                }

                var stream = await retrieval.GetResultStream(token);

                return File(stream, retrieval.ContentType, retrieval.FileName, retrieval.LastWriteTimeUtc.HasValue ? new DateTimeOffset(retrieval.LastWriteTimeUtc.Value) : null, null);
            }
            catch (UnauthorizedAccessException)
            {
                return StatusCode(StatusCodes.Status403Forbidden);
            }
            catch (Exception ex)
            {
                _serviceEventHelper.LogException(ex, $"Get file '{model.Path}' failed");
                return Content("Error occurred");
            }
        }

        /// <summary>
        /// Form-bound input for catalog static file downloads; Id selects the catalog item and the
        /// two optional strings are passed to the retriever unchanged.
        /// </summary>
        public class GetCatalogStaticFileDataModel {
            public Guid Id { get; set; }
            public string? TordaNixCatalogPath { get; set; }
            public string? TordaNixCatalogItemType { get; set; }
        }
        
        /// <summary>
        /// Form-bound input for tracked file downloads; Path is declared non-null but binding does
        /// not enforce it here.
        /// </summary>
        public class GetFileDataModel {
            public string Path { get; set; } = null!;
            public string? TordaNixCatalogPath { get; set; }
            public string? TordaNixCatalogItemType { get; set; }
        }
    }
}
