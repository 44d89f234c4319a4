/*
 * Common contract of the API error handlers: return true and an ObjectResult when the exception is
 * handled.
 */
using Microsoft.AspNetCore.Mvc;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public interface IApiErrorExceptionHandler
{
    bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext,
        System.Exception exception, out ObjectResult objectResult);
}
