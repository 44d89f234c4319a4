/*
 * Maps identity provider exceptions to error responses before the base chain. A missing provider
 * becomes NotFound, an id conflict becomes a MalformedValue on the Type field, and a name conflict
 * becomes a MalformedValue on the Name field.
 */
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public class IdPApiErrorExceptionHandler : ApiErrorExceptionHandlerBase, IApiErrorExceptionHandler
{
    public IdPApiErrorExceptionHandler(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe) : base(eventBusPipe)
    {
    }

    public override bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext,
        System.Exception exception, out ObjectResult objectResult)
    {
        // The raw exception message is used, so the configured preamble never appears on these
        // responses.
        if (exception is IdPMissingException idpMissingException)
        {
            objectResult = Helper.ErrorResponseBuilder.NotFound(idpMissingException.Message);
            return true;
        }
        
        // Id conflicts are reported against the Type field, not an Id field.
        if (exception is IdPIdConflictException idpIdConflictException)
        {
            objectResult = Helper.ErrorResponseBuilder.MalformedValue("Type", idpIdConflictException.Message);
            return true;
        }
        
        if (exception is IdPNameConflictException idpConflictException)
        {
            objectResult = Helper.ErrorResponseBuilder.MalformedValue("Name", idpConflictException.Message);
            return true;
        }

        return base.TryHandleException(configuration, actionContext, exception, out objectResult);
    }

    public bool IsDefault => false;
}
