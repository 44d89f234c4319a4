using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Morph.Server.WebConsole.Middleware;

// Это миддлевар, который вводит запреты на доступ к GRPC-сервисам, которые доступны только по NamePipe
public class NamedPipeOnlyGrpcMiddleware
{
	private readonly RequestDelegate _next;

	public NamedPipeOnlyGrpcMiddleware(RequestDelegate next)
	{
		_next = next;
	}

	public async Task InvokeAsync(HttpContext context)
	{
		var contentType = context.Request.ContentType;

		if (contentType != null && contentType.StartsWith("application/grpc", StringComparison.OrdinalIgnoreCase))
		{
			bool isNamedPipe = context.Connection.LocalIpAddress == null && context.Connection.RemoteIpAddress == null;

			if (!isNamedPipe)
			{
				// Возвращаем ошибку 403 Forbidden, если gRPC запрос не через Named Pipes
				context.Response.StatusCode = StatusCodes.Status403Forbidden;
				context.Response.ContentType = "text/plain";
				await context.Response.WriteAsync("gRPC services are only accessible via Named Pipes");
				return;
			}
		}

		// Если условия выполнены, передаем управление следующему middleware
		await _next(context);
	}
}
