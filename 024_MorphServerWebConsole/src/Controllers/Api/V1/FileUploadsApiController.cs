/*
 * Exposes the HTTP endpoints of a per-space file upload workflow. A client first creates an upload
 * context from a consumer definition, can read it back by id, streams files into slots of that
 * context, and deletes either single files or the whole context. Every action first asks the
 * authorization service whether the request's initiator may perform a file operation on the
 * current space, and returns a challenge when denied. Creating, reading and uploading use
 * FileUpload, and both deletes use FileDeletion. Storage and lookup are delegated to the file
 * uploads service, and its results are mapped to response models with ToModel.
 */
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Morph.Server.BusinessLogic.Services.FileUploads;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.Server.Dto.V1.FileUpload;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.DtoBuilders;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;

namespace Morph.Server.WebConsole.Controllers.Api.V1
{
    /// <summary>
    /// Exceptions thrown by the actions are handled by the configured extended API error handler,
    /// with "File upload error" as the preamble. This includes the exception raised when a second
    /// file is sent in one upload request.
    /// </summary>
    [Route("api/v1/space/{spaceid}/uploads")]
    [ApiErrorHandlingConfiguration(ExceptionHandlerType = typeof(ApiExceptionHandlers.ExtendedApiErrorExceptionHandler), ErrorPreamble = "File upload error")]
    public class FileUploadsApiController : FeatureBaseApiController
    {
        private readonly ICurrentContext _currentContext;
        private readonly IAuthorizationService _authorizationService;
        private readonly IFileUploadsService _fileUploadsService;
        public FileUploadsApiController(
            ICurrentContext currentContext, 
            IAuthorizationService authorizationService,
            IFileUploadsService fileUploadsService)
        {
            _currentContext = currentContext;
            _authorizationService = authorizationService;
            _fileUploadsService = fileUploadsService;
        }
        
        [HttpPost("context")]
        public async Task<IActionResult> CreateUploadContext([FromBody] UploadConsumerDefinitionDto consumerDto, CancellationToken token)
        {
            // Validation of the body DTO is run explicitly here. On failure, the ModelState errors
            // are returned as a bad-arguments response before any authorization check or service
            // call.
            if (!TryValidateModel(consumerDto))
            {
                return ErrorResponseBuilder.BadArguments(ModelState);
            }
                
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new SpaceResource(_currentContext.Space),
                operations: FilesOperations.FileUpload,
                token: token);
            
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext, "File upload not authorized");
            }
            
            // The DTO is converted to a service model bound to the current space, so the context
            // is created in the same space that was just authorized.
            var def = consumerDto.ToModel(_currentContext.Space);
            var statusDto = await _fileUploadsService.CreateUploadContext(def, token);
            return Ok(statusDto.ToModel());
        }

        [HttpGet("context/{contextId}")]
        public async Task<IActionResult> GetUploadContext(string contextId, CancellationToken token)
        {
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new SpaceResource(_currentContext.Space),
                operations: FilesOperations.FileUpload,
                token: token);
            
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext, "File upload not authorized");
            }
            
            // The lookup is synchronous, and a null result becomes 404. Authorization runs first,
            // so an unauthorized caller gets the challenge whether or not the id exists.
            var context = _fileUploadsService.GetUploadContext(contextId);
            if (context == null)
            {
                return NotFound();
            }
            
            return Ok(context.ToModel());
        }
        
        /// <summary>
        /// Form value binding and the request size limit are turned off so that FileStreamingHelper
        /// can read the body as a raw stream of any length.
        /// </summary>
        [HttpPost("context/{contextId}/slot/{slotId}")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> UploadFile(string contextId, string slotId, CancellationToken token)
        {
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new SpaceResource(_currentContext.Space),
                operations: FilesOperations.FileUpload,
                token: token);
            
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext, "File upload not authorized");
            }

            // Both variables are captured by the streaming callback. uploadedFile holds the
            // service result, and alreadyUploaded lets only the first file part through.
            UploadedFile? uploadedFile = null;
            var alreadyUploaded = false;
            await FileStreamingHelper.StreamFiles(
                Request, 
                async (stream, filename, size, type, _, __) =>
                {
                    // A second file part in the same request throws. By then the first file has
                    // already been passed to UploadFileAsync, and the exception propagates out of
                    // StreamFiles.
                    if (alreadyUploaded)
                    {
                        throw new Exception("Multiple files are not allowed");
                    }
                    
                    // When files are streamed with transfer encoding chunked, the size is not known in beforehand
                    if (!size.HasValue && Request.Headers.TryGetValue("X-Files-Size", out StringValues value))
                    {
                        // Example: a chunked body sent with the header X-Files-Size: 1048576 gives
                        // a size of 1048576. Only the first header value is read, and a
                        // non-numeric value makes long.Parse throw.
                        long parsedSize = long.Parse(value[0]!);
                        size = parsedSize;
                    }
                    
                    uploadedFile = await _fileUploadsService.UploadFileAsync(contextId, slotId, stream, filename, type, size, token);
                    
                    alreadyUploaded = true;
                }, 
                default);
            
            // Null here means the callback never ran, so the request carried no file part.
            if (uploadedFile == null)
            {
                return BadRequest("No file was uploaded");
            }
            
            return Ok(uploadedFile.ToModel());
        }
        
        [HttpDelete("context/{contextId}/file/{fileId}")]
        public async Task<IActionResult> DeleteUploadedFile(string contextId, string fileId, CancellationToken token)
        {
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new SpaceResource(_currentContext.Space),
                operations: FilesOperations.FileDeletion,
                token: token);
            
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext, "File deletion not authorized");
            }

            // A false result from the service is answered with 404, and an empty 200 confirms the
            // deletion.
            if (!await _fileUploadsService.DeleteUploadedFileAsync(contextId, fileId, token))
            {
                return NotFound();
            }

            return Ok();
        }
        
        [HttpDelete("context/{contextId}")]
        public async Task<IActionResult> DeleteUpload(string contextId, CancellationToken token)
        {
            var hasAccess = await _authorizationService.AuthorizeAsync(
                principal: _currentContext.InitiatorContext,
                resource: new SpaceResource(_currentContext.Space),
                operations: FilesOperations.FileDeletion,
                token: token);
            
            if (!hasAccess.Succeeded)
            {
                return Challenge(_currentContext, "Upload deletion not authorized");
            }

            // This removes the whole upload context rather than one file. As with single files, a
            // false result from the service becomes 404.
            if (!await _fileUploadsService.DeleteUpload(contextId, token))
            {
                return NotFound();
            }

            return Ok();
        }
    }
}
