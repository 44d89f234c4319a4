/*
 * Executes FileStreamResult actions. A buffer size is chosen from the stream's type and length,
 * then the base SetHeadersAndLog sets headers and works out any range. If a body is due, it is
 * streamed through the base WriteFileAsync.
 */
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Morph.Server.WebConsole.Results;

public class FileStreamResultEnhancedExecutor : FileResultExecutorEnhancedBase, IActionResultExecutor<FileStreamResult>
{
	public FileStreamResultEnhancedExecutor(ILoggerFactory loggerFactory)
		: base(CreateLogger<FileStreamResultExecutor>(loggerFactory))
	{
	}

	public async virtual Task ExecuteAsync(ActionContext context, FileStreamResult result)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (result == null)
		{
			throw new ArgumentNullException("result");
		}

		using (result.FileStream)
		{
			long? fileLength = null;
			// Length is known only for seekable streams; otherwise null is passed on as the file
			// length.
			fileLength = (result.FileStream.CanSeek ? new long?(result.FileStream.Length) : null);
			int num = 131072; ;
			// CryptoStream and streams over 4 MiB get a 1 MiB buffer, and all others get 128 KiB;
			// for example, a 10 MiB file uses 1 MiB. Reading Length on a non-seekable stream
			// throws, and the empty catch keeps the 128 KiB default.
			try
			{
				if (result.FileStream is CryptoStream)
				{
					num = 1024 * 1024;
				}
				else if (result.FileStream.Length > ThresholdBytes)
				{
					num = 1024 * 1024;
				}
				else
				{
					num = 128 * 1024;
				}
			}
			catch (Exception) { }

            // flag tells whether a body should be sent; begin and count give the requested range,
            // with begin null for the full file.
            var (begin, count, flag) = SetHeadersAndLog(context, result, fileLength, result.EnableRangeProcessing, result.LastModified, result.EntityTag);
            if (flag)
            {
                await WriteFileAsync(context, result, begin, count, num);
            }
        }
	}

	protected virtual Task WriteFileAsync(ActionContext context, FileStreamResult result, RangeItemHeaderValue range, long rangeLength, int bufferSize)
	{
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}

		if (result == null)
		{
			throw new ArgumentNullException("result");
		}

		// A zero-length range writes nothing; the outer using still disposes the stream.
		if (range != null && rangeLength == 0L)
		{
			return Task.CompletedTask;
		}

		return WriteFileAsync(context.HttpContext, result.FileStream, range, rangeLength, bufferSize);
	}
}
