/*
 * Serves a physical file and then deletes it from disk. The delete sits in finally, so the file is
 * removed even when sending fails or the client disconnects.
 */
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Net.Http.Headers;

namespace Morph.Server.WebConsole.Results;

public class RemoveOnDownloadPhysicalFileResult : PhysicalFileResult
{
	public RemoveOnDownloadPhysicalFileResult(string fileName, string contentType)
		: base(fileName, contentType)
	{
	}

	public RemoveOnDownloadPhysicalFileResult(string fileName, MediaTypeHeaderValue contentType)
		: base(fileName, contentType)
	{
	}

	public override async Task ExecuteResultAsync(ActionContext context)
	{
		try
		{
			await base.ExecuteResultAsync(context);
		}
		finally
		{
			// File.Delete does nothing if the file is already gone.
			File.Delete(FileName);
		}
	}
}
