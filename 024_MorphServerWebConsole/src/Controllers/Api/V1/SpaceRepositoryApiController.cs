/*
 * Exposes HTTP endpoints that manage the repository file of the space resolved for the current
 * request: changing its read and write passwords, reading its metadata, checking and installing a
 * file by path, and uploading a new file. Password changes go through the shared connectors
 * service, whose Either result becomes either 200 OK plus an event on the event bus or a field
 * error. Uploads stream the request body into a randomly named temp file in the space root and
 * check its size and read password on that copy. For an install, the copy is then hot-swapped into
 * place before the new path is recorded with the spaces manager. The temp file is deleted in a
 * finally block.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto.V1.FileUpload;
using Morph.Server.Dto.V1.SpaceRepository;
using Morph.Server.Dto.V1.Spaces;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Abstractions;
using Microsoft.Extensions.Primitives;
using Morph.Server.WebConsole.Attributes;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

    /// <summary>
    /// All actions are routed under one space id, require the AdminAccess policy, and pass through
    /// the RequireSpaceContextAttribute service filter; each handler reads the space from
    /// _currentContext.Space rather than binding spaceid itself.
    /// </summary>
    [Route("api/v1/spaces/{spaceid}/repository")]
    [AuthorizeAccessRoles(Policy = "AdminAccess")]
    [ServiceFilter(typeof(RequireSpaceContextAttribute))]
    public class SpaceRepositoryApiController : BaseApiController
    {
        private readonly ISpacesManager _spacesManager;
        private readonly ICurrentContext _currentContext;
        private readonly IRepositoryHotSwapService _hotSwapService;
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly IEventBusPipe<SpaceRepositoryApiController> _eventBusPipe;
        readonly IFileSystem _fileSystem;

        public SpaceRepositoryApiController(
            ISpacesManager spacesManager,
            ICurrentContext currentContext,
            IRepositoryHotSwapService hotSwapService,
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            IEventBusPipe<SpaceRepositoryApiController> eventBusPipe,
            IFileSystem fileSystem)
        {
            _spacesManager = spacesManager;
            _currentContext = currentContext;
            _hotSwapService = hotSwapService;
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _eventBusPipe = eventBusPipe;
            _fileSystem = fileSystem;
        }

        [HttpPost("changeReadPassword")]
        public Task<IActionResult> ChangeReadPasswordAsync(
            [FromBody] ChangeReadPasswordRequestDto requestDto,
            CancellationToken cancellationToken)
        {
            var space = _currentContext.Space;
            // Both password fields are wrapped as F# options, so a null old or new password
            // reaches the service as None rather than null.
            var request = new SharedConnectorChangeReadPasswordRequest(
                requestDto.OldReadPassword.SomeIfNotNull(),
                requestDto.NewReadPassword.SomeIfNotNull()
            );
            // The service call runs synchronously; its Either result is folded into an
            // IActionResult and wrapped with Task.FromResult, so the Task return adds no
            // asynchrony.
            return Task.FromResult(_spaceSharedConnectorsService.ChangeReadPassword(space, request, _currentContext.InitiatorContext)
                .Either<Unit, Exception, IActionResult>(
                    _ =>
                    {
                        // The change event is queued only on the success branch, so a failed
                        // change publishes nothing.
                        _eventBusPipe.EnqueueEvent(new RepositoryReadPasswordChangedEvent(_currentContext.InitiatorContext, space));
                        return Ok();
                    },
                    errorResult =>
                    {
                        // Known provider exceptions become 400 field errors tied to one input:
                        // WrongReadPasswordException marks OldReadPassword and
                        // WrongSetPasswordException marks NewReadPassword; any other exception
                        // becomes a generic shared connectors error.
                        return errorResult switch
                        {
                            Morph.DataDrivers.RepositoryProviders.WrongReadPasswordException readPasswordException =>
                                ErrorResponseBuilder.BadArguments(new FieldError("OldReadPassword",
                                    readPasswordException.Message, FieldErrorType.WrongValue)),
                            Morph.DataDrivers.RepositoryProviders.WrongSetPasswordException setPasswordException =>
                                ErrorResponseBuilder.BadArguments(new FieldError("NewReadPassword",
                                    setPasswordException.Message, FieldErrorType.WrongValue)),
                            _ =>
                                ErrorResponseBuilder.ComposeSharedConnectorsError("Changing read password failed",
                                    errorResult)
                        };
                    }
                )
            );
        }

        [HttpPost("changeWritePassword")]
        public Task<IActionResult> ChangeWritePasswordAsync(
            [FromBody] ChangeWritePasswordRequestDto requestDto)
        {
            var space = _currentContext.Space;
            // Unlike the read-password endpoint, these fields go through
            // SomeIfNotNullOrEmptyString rather than SomeIfNotNull.
            var request = new SharedConnectorChangeWritePasswordRequest(
                requestDto.OldWritePassword.SomeIfNotNullOrEmptyString(),
                requestDto.NewWritePassword.SomeIfNotNullOrEmptyString()
            );
            return Task.FromResult(_spaceSharedConnectorsService.ChangeWritePassword(space, request, _currentContext.InitiatorContext)
                .Either<Unit, Exception, IActionResult>(
                    _ =>
                    {
                        _eventBusPipe.EnqueueEvent(new RepositoryWritePasswordChangedEvent(_currentContext.InitiatorContext, space));
                        return Ok();
                    },
                    errorResult =>
                    {
                        // Only WrongWritePasswordException gets a field error, on
                        // OldWritePassword; there is no case for the new password, so every other
                        // failure falls through to the generic error.
                        return errorResult switch
                        {
                            Morph.DataDrivers.RepositoryProviders.WrongWritePasswordException writePasswordException =>
                                ErrorResponseBuilder.BadArguments(new FieldError(
                                    "OldWritePassword",
                                    writePasswordException.Message, FieldErrorType.WrongValue)),
                            _ =>
                                ErrorResponseBuilder.ComposeSharedConnectorsError("Changing write password failed",
                                    errorResult)
                        };
                    }
                )
            );
        }

        [HttpGet("meta")]
        public IActionResult GetRepositoryMetadata()
        {
            var metadata = _spaceSharedConnectorsService.GetSpaceRepositoryMetadata(_currentContext.Space);
            // Only the password flags are copied, so the response shows whether each password is
            // set but never a password value.
            return Ok(new RepositoryMetaDto
            {
                Errors = metadata.Errors,
                RepositoryPath = metadata.RepositoryPath,
                HasReadPassword = metadata.HasReadPassword,
                HasWritePassword = metadata.HasWritePassword
            });
        }

        [HttpPost("prevalidateFile")]
        public Task<IActionResult> PrevalidateRepositoryFile(
            [FromBody] PreValidateRepositoryFileRequestDto requestDto)
        {
            // The file is checked with no password: if that check fails, the file needs a read
            // password, so the flag is the negation.
            bool readPasswordRequired = !_spaceSharedConnectorsService.IsReadPasswordValid(
                requestDto.FilePath,
                FSharpOption<string>.None
            );

            // FileToBeOverriden is always false here because this endpoint copies nothing into the
            // space.
            var responseDto = new PreValidateRepositoryFileResponseDto
            {
                FilePath = requestDto.FilePath,
                ReadPasswordRequired = readPasswordRequired,
                FileToBeOverriden = false
            };

            return Task.FromResult((IActionResult)Ok(responseDto));
        }

        [HttpPost("installFile")]
        public async Task<IActionResult> InstallRepositoryFile(
            [FromBody] InstallRepositoryFileRequestDto requestDto)
        {
            // The supplied password, None when null, must open the file before anything is stored;
            // otherwise the request fails with a ReadPassword field error and the space is left
            // unchanged.
            if (!_spaceSharedConnectorsService.IsReadPasswordValid(
                    requestDto.FilePath,
                    requestDto.ReadPassword.SomeIfNotNull()
                ))
            {
                return ErrorResponseBuilder.BadArguments(new FieldError("ReadPassword", "Wrong read password",
                    FieldErrorType.WrongValue));
            }

            // The space record points straight at the client-supplied path; unlike the upload
            // endpoints, no copy is made and the name does not go through GetDestinationFilePath.
            await _spacesManager.UpdateSpaceAsync(new SpaceUpdateRepositoryRequest
            {
                SpaceName = _currentContext.Space.Name,
                RepositoryFilePath = requestDto.FilePath,
                RepositoryReadPassword = requestDto.ReadPassword.SomeIfNotNull()
            });

            return NoContent();
        }
        
        /// <summary>
        /// Form model binding is off so FileStreamingHelper can stream the body instead of MVC
        /// buffering it, and the request size limit is lifted, which leaves the 20,000,000-byte
        /// check below as the only cap, and only when a size is known.
        /// </summary>
        [HttpPost("preValidateContent")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> PreValidateRepositoryContent()
        {
            var space = _currentContext.Space;
            // destFilePath stays null if no file part is streamed.
            string destFilePath = null;
            string destDir = space.SpaceRootFolder;

            // The upload lands in a randomly named .sqlite file inside the space root, so it can
            // be inspected before any real file is touched.
            var tmpFilePath = _fileSystem.Path.Combine(destDir,
                FileSystemUtil.GenerateRandomTempFileName(".sqlite", true));

            try
            {
                await FileStreamingHelper.StreamFiles(Request, async (inputStream, filename, fileSize, contentType, metadata, _) =>
                {
                    {
                        // A part sent with chunked transfer may carry no size, so the
                        // client-declared X-Files-Size header is used; only its first value is
                        // read, and long.Parse throws on a non-numeric value.
                        if (fileSize == null && Request.Headers.TryGetValue("X-Files-Size", out var fileSizes))
                        {
                            var fileSizeValue = long.Parse(fileSizes[0]);
                            fileSize = fileSizeValue;
                        }

                        // Sizes above 20,000,000 bytes abort the request, so a 25,000,000-byte
                        // part throws here. When neither the part nor the header gives a size,
                        // this check is skipped and the upload is not capped.
                        if (fileSize is > 20000000)
                        {
                            throw new Exception("File too large");
                        }

                        // Only the final name segment of the client filename is kept; see
                        // GetDestinationFilePath.
                        destFilePath = GetDestinationFilePath(destDir, filename);
                        
                        // File.Create truncates, so if the callback runs for several file parts,
                        // each overwrites the same temp file; only the last part, whose name ends
                        // up in destFilePath, is validated.
                        using (var stream = _fileSystem.File.Create(tmpFilePath))
                        {
                            await inputStream.CopyToAsync(stream);
                        }
                    }
                });
                
                bool readPasswordRequired = !_spaceSharedConnectorsService.IsReadPasswordValid(
                    tmpFilePath,
                    FSharpOption<string>.None
                );

                // FilePath is the would-be destination in the space root, and FileToBeOverriden
                // tells the client whether an install would replace an existing file there.
                var responseDto = new PreValidateRepositoryFileResponseDto
                {
                    FilePath = destFilePath,
                    ReadPasswordRequired = readPasswordRequired,
                    FileToBeOverriden = _fileSystem.File.Exists(destFilePath)
                };

                return Ok(responseDto);
            }
            finally
            {
                // Runs after success, a wrong-size exception or any other failure alike; this
                // endpoint never keeps the upload.
                _fileSystem.File.Delete(tmpFilePath);
            }
        }
        
        [HttpPost("installContent")]
        [HttpPut("installContent")]
        [DisableFormValueModelBinding]
        [DisableRequestSizeLimit]
        public async Task<IActionResult> UploadRepository()
        {
            var space = _currentContext.Space;

            // PUT means the caller accepts replacing an existing file; POST to the same route gets
            // a 409 when the destination exists.
            var overrideFile = Request.Method == HttpMethod.Put.Method;
            string destFilePath = null;
            string destDir = space.SpaceRootFolder;

            var tmpFilePath = _fileSystem.Path.Combine(destDir,
                FileSystemUtil.GenerateRandomTempFileName(".sqlite", true));

            try
            {
                // Unlike the pre-validation endpoint, this one keeps the form values StreamFiles
                // returns, because the read password arrives as a form field alongside the file.
                var values = await FileStreamingHelper.StreamFiles(Request, async (inputStream, filename, fileSize, contentType, metadata, _) =>
                {
                    {
                        //fileSize may be null in case of using chunked encoding
                        if (fileSize == null && Request.Headers.TryGetValue("X-Files-Size", out var fileSizes))
                        {
                            var fileSizeValue = long.Parse(fileSizes[0]);
                            fileSize = fileSizeValue;
                        }

                        // Same 20,000,000-byte cap as in PreValidateRepositoryContent.
                        if (fileSize is > 20000000)
                        {
                            throw new Exception("File too large");
                        }

                        destFilePath =
                            GetDestinationFilePath(destDir, filename);

                        using (var stream = _fileSystem.File.Create(tmpFilePath))
                        {
                            await inputStream.CopyToAsync(stream);
                        }
                    }
                });

                // The conflict check runs after streaming because the destination name is only
                // known once the file part's name has been read.
                if (!overrideFile && _fileSystem.File.Exists(destFilePath))
                {
                    return ErrorResponseBuilder.Conflict("File already exists");
                }

                var readPassword = values.GetValue("readPassword").FirstValue;

                // The password is checked against the temp copy, not the destination, so a wrong
                // password leaves any existing repository file untouched.
                if ( !_spaceSharedConnectorsService.IsReadPasswordValid(
                        tmpFilePath,
                        readPassword.SomeIfNotNull()
                    ))
                {
                    return ErrorResponseBuilder.BadArguments(new FieldError("readPassword", "Wrong read password",
                        FieldErrorType.WrongValue));
                }
                
                // The swap happens before the space record is updated, so if it throws,
                // UpdateSpaceAsync is never reached and the stored path stays as it was.
                // CancellationToken.None means an aborted request does not cancel the swap.
                await _hotSwapService.ReplaceRepositoryWithTempFile(space, tmpFilePath,destFilePath, CancellationToken.None);
                
                
                // Records the destination path together with the password that opened the file.
                await _spacesManager.UpdateSpaceAsync(new SpaceUpdateRepositoryRequest
                {
                    SpaceName = _currentContext.Space.Name,
                    RepositoryFilePath = destFilePath,
                    RepositoryReadPassword = readPassword.SomeIfNotNull()
                });

               
                return NoContent();
            }
            finally
            {
                // Deletes the temp file whether the upload was rejected, failed or installed.
                _fileSystem.File.Delete(tmpFilePath);
            }
        }

        /// <summary>
        /// Strips any directory part from the client-supplied name so the file is placed directly
        /// in destDir. For example, with destDir /spaces/a and filename ../x/repo.sqlite,
        /// GetFileName gives repo.sqlite and the result is /spaces/a/repo.sqlite. Empty, "." and
        /// ".." names throw.
        /// </summary>
        private string GetDestinationFilePath(string destDir, string filename)
        {
            var name = _fileSystem.Path.GetFileName(filename);
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                throw new Exception("Invalid file name");
            }

            return _fileSystem.Path.Combine(destDir, name);
        }
    }
