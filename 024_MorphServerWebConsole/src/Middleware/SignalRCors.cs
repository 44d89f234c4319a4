/*
 * For requests under /hubs whose Origin exactly matches the request's own scheme and host, adds
 * allow-origin and allow-credentials CORS headers when the response starts. Every request then
 * continues down the pipeline.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Middleware;

public sealed class SignalRCors
{
	static readonly string[] stringArray = { "true" };
	private readonly RequestDelegate _next;

	public SignalRCors(RequestDelegate next)
	{
		_next = next;
	}

	public async Task Invoke(HttpContext context)
	{
		if (context.Request.Path != null)
		{

			if (context.Request.Path.StartsWithSegments("/hubs"))
			{
				string origin = context.Request.Headers["Origin"];
				if (!string.IsNullOrEmpty(origin) && string.Equals(origin, $"{context.Request.Scheme}://{context.Request.Host}", StringComparison.OrdinalIgnoreCase))
				{
					// Headers are set in OnStarting, so they are applied however the hub endpoint
					// writes its response.
					context.Response.OnStarting((state) =>
					{
						var httpContext = (HttpContext)state;
						httpContext.Response.Headers[HeaderNames.AccessControlAllowOrigin] = new[] { origin };
						httpContext.Response.Headers[HeaderNames.AccessControlAllowCredentials] = stringArray;
						return Task.FromResult(0);

					}, context);
				}
			}
		}
		await _next(context);
	}
}
