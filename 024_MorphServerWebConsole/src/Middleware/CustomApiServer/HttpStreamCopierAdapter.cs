/*
 * Implements IHttpStreamCopierAdapter by delegating to ASP.NET Core's StreamCopyOperation. It
 * copies up to count bytes, or the whole stream when count is null, using the given buffer size.
 */
using Morph.Server.BusinessLogic.Services.CustomApiServer;

using Microsoft.AspNetCore.Http.Extensions;

namespace Morph.Server.WebConsole.Middleware.CustomApiServer
{
  public class HttpStreamCopierAdapter : IHttpStreamCopierAdapter
  {
    public Task CopyToAsync(Stream source, Stream destination, long? count, int bufferSize, CancellationToken cancel)
    {
      return StreamCopyOperation.CopyToAsync(source, destination, count, bufferSize, cancel);
    }
  }
}
