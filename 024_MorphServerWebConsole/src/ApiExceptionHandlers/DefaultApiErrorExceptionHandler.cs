/*
 * The fallback handler, marked by IsDefault returning true. Its TryHandleException only delegates
 * to the base chain, so it maps every exception using the shared base rules alone.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public class DefaultApiErrorExceptionHandler : ApiErrorExceptionHandlerBase, IApiErrorExceptionHandler, IDefaultApiErrorExceptionHandler
{
    public bool IsDefault => true;

    public override bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext, System.Exception exception, out ObjectResult objectResult)
    {
        return base.TryHandleException(configuration, actionContext, exception, out objectResult);
    }
    
    public DefaultApiErrorExceptionHandler(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe) : base(eventBusPipe)
    {
    }
}
