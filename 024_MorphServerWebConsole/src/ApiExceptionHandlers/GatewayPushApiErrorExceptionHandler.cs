/*
 * Maps trigger configuration exceptions to error responses, then defers to the base chain. The two
 * site URL errors become MalformedValue results naming the SiteUrl field. Configuration validation
 * errors and unsupported trigger types become general errors.
 */
using Microsoft.AspNetCore.Mvc;
using Morph.Server.FSLogic.Models.Triggers.Exceptions;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public class GatewayPushApiErrorExceptionHandler : ApiErrorExceptionHandlerBase, IApiErrorExceptionHandler
{
    public GatewayPushApiErrorExceptionHandler(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe) : base(eventBusPipe)
    {
    }

    public override bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext,
        System.Exception exception, out ObjectResult objectResult)
    {
        // Assigned up front; every return path below overwrites it.
        objectResult = null;
        
        // Messages in this handler are sent as they are. FormatMessage is not applied, so the
        // configured preamble is never added.
        if (exception is SharePointSiteUrlRequiredException)
        {
            objectResult = Helper.ErrorResponseBuilder.MalformedValue("SiteUrl", exception.Message);
            return true;
        }

        if (exception is SharePointSiteUrlValidationException sharePointSiteUrlValidationException)
        {
            objectResult = Helper.ErrorResponseBuilder.MalformedValue("SiteUrl", sharePointSiteUrlValidationException.Message);
            return true;
        }

        if (exception is SharePointConfigurationValidationException sharePointConfigurationValidationException)
        {
            objectResult = Helper.ErrorResponseBuilder.GeneralError(sharePointConfigurationValidationException.Message);
            return true;
        }

        if (exception is UnsupportedTriggerTypeException)
        {
            objectResult = Helper.ErrorResponseBuilder.GeneralError(exception.Message);
            return true;
        }

        return base.TryHandleException(configuration, actionContext, exception, out objectResult);
    }

    public bool IsDefault => false;
}
