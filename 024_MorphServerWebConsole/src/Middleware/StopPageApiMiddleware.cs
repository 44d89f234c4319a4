using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.Dto;
using Morph.Server.Dto.Error;
using Morph.Server.WebConsole.Helper;
using Morph.Server.WebConsole.Services;
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Morph.Server.WebConsole.Middleware;

public sealed class StopPageApiMiddleware
{
	private readonly RequestDelegate _next;
	private readonly IGlobalServerStatusService globalServerStatusService;
	public StopPageApiMiddleware(
	)
	{
	}
	public StopPageApiMiddleware(RequestDelegate next, IWebHostEnvironment _hostingEnvironment, IGlobalServerStatusService globalServerStatusService)
	{
		_next = next;
		this.globalServerStatusService = globalServerStatusService;
	}

	public async Task Invoke(HttpContext context)
	{
		var status = globalServerStatusService.GlobalServerStatus;
		var isStoping = status == GlobalServerStatus.Stopping;
        var isError = status == GlobalServerStatus.Error;

		if (!isError)
        {
			if (context.Request.Path.StartsWithSegments("/signalr", StringComparison.OrdinalIgnoreCase) || // RealTime
				context.Request.Path.StartsWithSegments("/hubs", StringComparison.OrdinalIgnoreCase)) // SignalR
			{
				// We want to delay setting the response of websockets for 2.5 sec to prevent 
				// client's reconnectors counter reaching default max limit. Turns out 2.5s is 
				// enough for client to reach max of reconnect attempts. 
				if (!isStoping)
				{
					await Task.Delay(2500).ConfigureAwait(false);
				}

				context.Features?.Get<Microsoft.AspNetCore.Connections.Features.IConnectionLifetimeFeature>()?.Abort();
				//we dont' need call 'next.Invoke(context);' 
				return;
			}
		}

        if (!isError)
        {

			if (context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase))
			{
				if (!context.Request.Path.StartsWithSegments("/api/v1/server/status", StringComparison.OrdinalIgnoreCase))
				{
					// Добавим задержку к ответам апи для клиентских объектов на время перезапуска, чтобы они не обрабатывали бесконечно
					// запросы инициализации (например, сбрасывали в цикле токен после получения 401) 
					var result = ErrorResponseBuilder.ServiceNotReady(
						isStoping
							? "TordaNix Hub is stopping."
							: "TordaNix Hub is starting. Try again later.",
						isStoping ? ServiceNotReadyErrorCode.Stopping : ServiceNotReadyErrorCode.Starting
					);
					var errorResponce = result.Item1;
					var code = result.Item2;
					var str = JsonConvert.SerializeObject(errorResponce);
					var buffer = Encoding.UTF8.GetBytes(str);

					context.Response.StatusCode = code;
					context.Response.ContentLength = buffer.Length;
					context.Response.ContentType = $"application/json; charset=utf-8";

					if (!isStoping)
					{
						await Task.Delay(2500).ConfigureAwait(false);
					}
					await context.Response.Body.WriteAsync(buffer, 0, buffer.Length);
					return;
				}
			}
		}
		await _next.Invoke(context);
	}
}
