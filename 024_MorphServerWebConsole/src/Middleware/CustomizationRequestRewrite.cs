/*
 * Rewrites favicon and default-logo requests to files in the custom theme under the web root when
 * those files exist, then passes the request on, so the rest of the pipeline sees the rewritten
 * path.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Middleware;

public sealed partial class CustomizationRequestRewrite
{
	private RequestDelegate _next;
	private IWebHostEnvironment _hostingEnvironment;

	public CustomizationRequestRewrite(RequestDelegate next, IWebHostEnvironment hostingEnvironment)
	{
		_next = next;
		_hostingEnvironment = hostingEnvironment;
	}

	public Task Invoke(HttpContext context)
	{
		var webRootFileProvider = _hostingEnvironment.WebRootFileProvider;

		if (string.Equals(context.Request.Path, "/favicon.ico", StringComparison.OrdinalIgnoreCase))
		{
			// With no custom favicon the request still moves to the default theme, so /favicon.ico
			// never goes on unchanged.
			if (webRootFileProvider.GetFileInfo("themes/custom/favicon.ico").Exists)
			{
				context.Request.Path = new PathString("/themes/custom/favicon.ico");
			}
			else
			{
				
				context.Request.Path = new PathString("/themes/default/favicon.ico");

			}
		}

		// The logo is redirected only when a custom file exists; otherwise the default path stays.
		if (string.Equals(context.Request.Path, "/themes/default/logo.png", StringComparison.OrdinalIgnoreCase))
		{
			if (webRootFileProvider.GetFileInfo("themes/custom/logo.png").Exists)
			{
				context.Request.Path = new PathString("/themes/custom/logo.png");
			}
		}
		return _next(context);
	}
}
