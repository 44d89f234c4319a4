/*
 * While the server is not ready, page requests are sent to the status page by rewriting their path
 * to /status/page. Paths under any listed segment, and gRPC requests, pass through untouched, so
 * APIs, hubs and static assets keep working during start or stop.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Morph.Server.BusinessLogic.Services;
using Microsoft.Extensions.FileProviders;
using System;
using System.Threading.Tasks;
using Morph.Server.WebConsole.Services;
using System.Linq;

namespace Morph.Server.WebConsole.Middleware;

public sealed class StopPageMiddleware
{
	private readonly RequestDelegate _next;
	private readonly IGlobalServerStatusService _globalServerStatusService;
	private readonly IWebHostEnvironment _hostingEnvironment;
    /// <summary>
    /// StartsWithSegments matches whole segments, case-insensitively, so /apix is not treated as
    /// /api but /API/x is.
    /// </summary>
    static readonly string[] _passthroughtSegments = new[] { "/status", "/api", "/signalr", "/hubs", "/images", "/themes", "/wlib", "/dev" };

	public StopPageMiddleware(RequestDelegate next, IWebHostEnvironment _hostingEnvironment, IGlobalServerStatusService globalServerStatusService)
	{
		_next = next;
		_globalServerStatusService = globalServerStatusService;
		this._hostingEnvironment = _hostingEnvironment;
	}

	public Task Invoke(HttpContext context)
	{
		// Проверяем, не относится ли текущий запрос к одному из специальных маршрутов
		if (_passthroughtSegments.Any(x => context.Request.Path.StartsWithSegments(x, StringComparison.OrdinalIgnoreCase)))
		{
			return _next.Invoke(context);
		}

		// Дополнительная проверка на сопряжение с grpc запросами
		if (context.Request.ContentType?.StartsWith("application/grpc", StringComparison.OrdinalIgnoreCase) == true)
		{
			return _next.Invoke(context);
		}

		if (!_globalServerStatusService.IsReady())
		{
			// Only the path changes, and the request still goes on to the next middleware, which
			// now sees /status/page.
			context.Request.Path = new PathString("/status/page");
		}

		return _next.Invoke(context);
	}
}
