/*
 * Extends the base chain with validation, missing-key and missing-file exceptions, which are
 * checked before falling back to the base handler.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public class ExtendedApiErrorExceptionHandler : ApiErrorExceptionHandlerBase, IApiErrorExceptionHandler
{
    public ExtendedApiErrorExceptionHandler(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe) : base(eventBusPipe)
    {
    }
    
    public override bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext, System.Exception exception, out ObjectResult objectResult)
    {
        // This check runs ahead of the base chain, so a validation error becomes BadArguments with
        // the status left as the builder set it, not replaced by HttpCode.
        if (exception is DataValidationError dataValidationException)
        {
            objectResult = Helper.ErrorResponseBuilder.BadArguments(dataValidationException.ValidationErrors);
            return true;
        }

        // KeyNotFoundException and FileNotFoundException both map to NotFound with the formatted
        // message. In the base chain alone they would become general errors.
        if (exception is KeyNotFoundException keyException)
        {
            objectResult = Helper.ErrorResponseBuilder.NotFound(FormatMessage(configuration, keyException.Message));
            return true;
        }

        if (exception is System.IO.FileNotFoundException fileException)
        {
            objectResult = Helper.ErrorResponseBuilder.NotFound(FormatMessage(configuration, fileException.Message));
            return true;
        }

        return base.TryHandleException(configuration, actionContext, exception, out objectResult);
    }
    
    public bool IsDefault => false;
}
