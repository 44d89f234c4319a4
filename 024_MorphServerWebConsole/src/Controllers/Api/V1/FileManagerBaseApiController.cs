/*
 * Gives file-manager API controllers shared helpers. A derived controller resolves its paths and
 * session context, then calls one helper. The helper forwards the call to the file manager service
 * and turns the outcome into an HTTP result; every call except browsing also passes the current
 * initiator context. Browsing maps the domain result to a DTO, and downloads stream the retrieved
 * content as a file response. Uploads take one multipart file whose length is pinned to the
 * X-Files-Size header, and rename, delete and create calls return 204 No Content.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.BusinessLogic.Services.FileManager;
using Morph.Server.Dto.V1.FileManager;
using Morph.Server.WebConsole.DtoBuilders.V1;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.FileManager.Conflicts;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.Controllers.Api.V1;

public abstract class FileManagerBaseApiController : FeatureBaseApiController
{
    protected readonly IFileManagerService FileManagerService;

    protected FileManagerBaseApiController(IFileManagerService fileManagerService)
    {
        FileManagerService = fileManagerService;
    }

    /// <summary>
    /// Browsing takes no initiator context, unlike every other helper here.
    /// </summary>
    protected async Task<BrowseFolderResponseDto> BrowseFolderCore(
        FileManagerSessionContext sessionContext,
        string resolvedFolderPath,
        bool includeHidden,
        CancellationToken cancellationToken)
    {
        var domain = await FileManagerService.BrowseFolder(sessionContext, resolvedFolderPath, includeHidden, cancellationToken);
        return domain.ToBrowseFolderResponseDto();
    }

    /// <summary>
    /// The retrieval object has to outlive this method because the returned File result reads the
    /// stream only when the response body is written.
    /// </summary>
    protected async Task<IActionResult> DownloadFile(
        FileManagerSessionContext sessionContext,
        string resolvedParentFolderPath,
        string fileName,
        CancellationToken cancellationToken)
    {
        var retrieval = await FileManagerService.DownloadFile(
            CurrentContext.InitiatorContext, sessionContext, resolvedParentFolderPath, fileName, cancellationToken);
        // Disposal is tied to the response, so the retrieval and its stream are released after the
        // body is sent rather than when this method returns.
        Response.RegisterForDispose(retrieval);

        // Content-Length is set only when the source reports a size; otherwise the header is left
        // unset here.
        if (retrieval.ContentLength.HasValue)
        {
            Response.ContentLength = retrieval.ContentLength.Value;
        }

        var stream = await retrieval.GetResultStream(cancellationToken);

        // LastWriteTimeUtc, when present, becomes the Last-Modified value; no ETag is sent.
        return File(
            stream,
            retrieval.ContentType,
            retrieval.FileName,
            lastModified: retrieval.LastWriteTimeUtc.HasValue ? new DateTimeOffset(retrieval.LastWriteTimeUtc.Value) : null,
            entityTag: null);
    }

    /// <summary>
    /// Returns the name of the single uploaded file.
    /// </summary>
    protected async Task<string> UploadFileCore(
        FileManagerSessionContext sessionContext,
        string resolvedParentFolderPath,
        OnUploadedFileExists onUploadedFileExists,
        CancellationToken cancellationToken)
    {
        // Both locals are captured by the per-file callback, which is how the single-file rule and
        // the returned name carry across invocations.
        var alreadyUploaded = false;
        string uploadedFileName = null;

        await FileStreamingHelper.StreamFiles(Request, async (
                inputStream,
                filename,
                _,
                _,
                _,
                _
            ) =>
            {
                // A second file section in the same request throws here, after the first has
                // already been passed to the service.
                if (alreadyUploaded)
                {
                    throw new System.Exception("Multiple files are not allowed");
                }

                uploadedFileName = filename;

                // Validate the 'X-Files-Size' as this is a required header for chunked and
                // unchunked uploads to work correctly.
                var xFilesSize = Request.Headers["X-Files-Size"].FirstOrDefault();
                if (xFilesSize == null)
                {
                    throw new System.Exception("Can't upload a file because the X-Files-Size header wasn't provided");
                }

                // For example, a header of "1048576" parses to 1048576 bytes, while "1MB" fails
                // the parse and throws.
                if (!long.TryParse(xFilesSize, out var expectedSize))
                {
                    throw new System.Exception(
                        "Can't upload a file because the X-Files-Size header contains a non-integer value");
                }

                // Protect against clients that provide a content-length header that aren't equal
                // with X-Files-Size. This could be malicious, so we better end this at once.
                inputStream = new PredefinedLengthStream(inputStream, expectedSize);

                // The service reads the wrapped stream, not the raw section stream.
                await FileManagerService.UploadFile(CurrentContext.InitiatorContext, sessionContext, resolvedParentFolderPath, inputStream, filename, onUploadedFileExists, cancellationToken);

                // Single-file only per request - any further file is rejected.
                alreadyUploaded = true;
            }, default);

        // Null if the callback was never invoked.
        return uploadedFileName;
    }

    protected async Task<IActionResult> RenameFile(
        FileManagerSessionContext sessionContext,
        string resolvedFolderPath,
        string name,
        string newName,
        CancellationToken cancellationToken)
    {
        await FileManagerService.RenameFile(CurrentContext.InitiatorContext, sessionContext, resolvedFolderPath, name, newName, cancellationToken);
        // Like the other mutating helpers, success is reported as 204 with no body; exceptions
        // from the service are not caught here.
        return NoContent();
    }

    protected async Task<IActionResult> DeleteFile(
        FileManagerSessionContext sessionContext,
        string resolvedFilePath,
        CancellationToken cancellationToken)
    {
        await FileManagerService.DeleteFile(CurrentContext.InitiatorContext, sessionContext, resolvedFilePath, cancellationToken);
        return NoContent();
    }

    protected async Task<IActionResult> CreateFolder(
        FileManagerSessionContext sessionContext,
        string resolvedParentFolderPath,
        string newFolderName,
        CancellationToken cancellationToken)
    {
        await FileManagerService.CreateFolder(CurrentContext.InitiatorContext, sessionContext, resolvedParentFolderPath, newFolderName, cancellationToken);
        return NoContent();
    }

    protected async Task<IActionResult> RenameFolder(
        FileManagerSessionContext sessionContext,
        string resolvedParentFolderPath,
        string oldFolderName,
        string newFolderName,
        CancellationToken cancellationToken)
    {
        await FileManagerService.RenameFolder(CurrentContext.InitiatorContext, sessionContext, resolvedParentFolderPath, oldFolderName, newFolderName, cancellationToken);
        return NoContent();
    }

    protected async Task<IActionResult> DeleteFolder(
        FileManagerSessionContext sessionContext,
        string resolvedFolderPath,
        CancellationToken cancellationToken)
    {
        await FileManagerService.DeleteFolder(CurrentContext.InitiatorContext, sessionContext, resolvedFolderPath, cancellationToken);
        return NoContent();
    }
}
