/*
 * Describes an error response as three parts: the error body, the HTTP status and any extra
 * headers. It dispatches itself to the executor registered for ErrorActionResult, which writes
 * those three parts in order.
 */
namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ActionResults
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Extensions.DependencyInjection;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ActionExecutors;
    using Morph.Server.BusinessLogic.Services.CustomApiServer.Models;
    using Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters;

    public class ErrorActionResult:IApiServerActionResult
    {
        public ApiServerErrorResponseData ErrorResponseData { get; }

        public int HttpCode { get; }

        /// <summary>
        /// These headers are written before the status and body. Keys are used as header names
        /// exactly as given.
        /// </summary>
        public Dictionary<string, string> Headers { get; }

        public ErrorActionResult(ApiServerErrorResponseData errorResponseData, int httpCode, Dictionary<string, string> headers)
        {
            ErrorResponseData = errorResponseData;
            HttpCode = httpCode;
            // Headers may be empty but not null, because the executor loops over them without
            // checking.
            Headers = headers ?? throw new ArgumentNullException(nameof(headers));
        }

        /// <summary>
        /// This shorter form uses status 500 and an empty header set. For example, new
        /// ErrorActionResult(data) produces a 500 response with only the error body.
        /// </summary>
        public ErrorActionResult(ApiServerErrorResponseData errorResponseData, int httpCode = 500)
            : this(errorResponseData, httpCode, new Dictionary<string, string>())
        {
        }

        public Task ExecuteResultAsync(ApiServerContext context, CancellationToken cancellationToken)
        {
            return context.Services.GetRequiredService<IApiServerActionResultExecutor<ErrorActionResult>>().ExecuteAsync(context, this, cancellationToken);
        }
    }
}
