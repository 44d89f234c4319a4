/*
 * Strips a fixed list of response headers just before the response starts, so the removal also
 * covers headers added later by middleware or endpoints further down.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace Morph.Server.WebConsole.Middleware;

public class HeaderRemoverMiddleware
{
    private readonly RequestDelegate           _next;
    private readonly ImmutableList<string>     _headersToRemove;


    public HeaderRemoverMiddleware(RequestDelegate next, ImmutableList<string> headersToRemove)
    {
        _next            = next;
        _headersToRemove = headersToRemove;
    }

    public async Task Invoke(HttpContext httpContext)
    {
        // The callback has to be registered before the next delegate runs, because OnStarting can
        // no longer be added once the response has begun.
        httpContext.Response.OnStarting(() =>
            {
                _headersToRemove.ForEach(header =>
                {
                    if (httpContext.Response.Headers.ContainsKey(header))
                    {
                        httpContext.Response.Headers.Remove(header);
                    }
                });

                return Task.FromResult(0);
            }
        );

        await _next(httpContext);
    }
}
