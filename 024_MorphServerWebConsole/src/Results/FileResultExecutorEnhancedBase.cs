/*
 * Base for file result executors, adding buffer-size constants and a shared streaming routine.
 * WriteFileAsync copies either the whole stream or one byte range to the response body and
 * disposes the file stream. Failures become either a 500 response or an aborted connection.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Morph.Server.WebConsole.Results;

public class FileResultExecutorEnhancedBase : FileResultExecutorBase
{
    protected const int BigBufferSize = 1024 * 1024;

    protected const int DefaultBufferSize = 128 * 1024;

    /// <summary>
    /// Streams longer than this 4 MiB get the 1 MiB buffer in the derived stream executor.
    /// </summary>
    protected const int ThresholdBytes = 4 * 1024 * 1024;

    protected static async Task WriteFileAsync(HttpContext context, Stream fileStream, RangeItemHeaderValue range, long rangeLength, int bufferSize)
    {
        Stream outputStream = context.Response.Body;
        using (fileStream)
        {
            try
            {
                if (range != null)
                {
                    // This needs a seekable stream and a set From. Example: for bytes=100-199, the
                    // stream is positioned at 100 and rangeLength 100 bytes are copied.
                    fileStream.Seek(range.From!.Value, SeekOrigin.Begin);
                    await StreamCopyOperation.CopyToAsync(fileStream, outputStream, rangeLength, bufferSize, context.RequestAborted);
                }
                else
                {
                    await StreamCopyOperation.CopyToAsync(fileStream, outputStream, null, bufferSize, context.RequestAborted);
                }
            }
            catch (CryptographicException ex)
            {
                // A cryptographic failure before any bytes are sent becomes a plain-text 500
                // carrying the exception message. Once the response has started, the status can no
                // longer change, so the connection is aborted.
                if (!context.Response.HasStarted)
                {
                    context.Response.Clear();
                    context.Response.StatusCode  = StatusCodes.Status500InternalServerError;
                    context.Response.ContentType = "text/plain";
                    await context.Response.WriteAsync(ex.Message);
                    return;
                }

                context.Abort();
            }
            catch (OperationCanceledException)
            {
                // A client disconnect cancels RequestAborted, and the connection is aborted
                // instead of the exception being rethrown.
                context.Abort();
            }
        }
    }
    public FileResultExecutorEnhancedBase(ILogger logger)
		: base(logger)
	{
	}
}
