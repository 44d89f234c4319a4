/*
 * Turns an exception thrown while serving an API request into an ObjectResult error response, with
 * an optional preamble in front of the message. TryHandleException tests the exception against a
 * fixed chain of types in order, builds the matching ErrorResponseBuilder result and passes each
 * message through FormatMessage. Derived handlers override TryHandleException to catch their own
 * exception types first and then fall back to this chain. The chain returns true on every path, so
 * the base never leaves an exception unhandled.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.WebConsole.Helper;

namespace Morph.Server.WebConsole.ApiExceptionHandlers;

public abstract class ApiErrorExceptionHandlerBase
{
    private const string DefaultMessage = "An error occurred. See server log for details";

    private readonly IEventBusPipe<ApiErrorExceptionHandlerBase> _eventBusPipe;

    protected ApiErrorExceptionHandlerBase(IEventBusPipe<ApiErrorExceptionHandlerBase> eventBusPipe)
    {
        _eventBusPipe = eventBusPipe;
    }

    /// <summary>
    /// Joins the configured preamble and the message. A null or whitespace-only preamble leaves
    /// just the message, and a null message becomes DefaultMessage.
    /// </summary>
    protected virtual string FormatMessage(ApiErrorHandlingConfig config, string originalMessage)
    {
        var sb = new StringBuilder();

        if (!string.IsNullOrWhiteSpace(config.ErrorPreamble))
        {
            sb.Append(config.ErrorPreamble);

            // Indexing the last character is valid because the preamble is known to be non-blank
            // here. A preamble ending in '.' or ';' is followed by a space, so "Upload failed."
            // gives "Upload failed. msg". Any other preamble is followed by a colon, so "Upload
            // failed" gives "Upload failed: msg".
            switch (config.ErrorPreamble[config.ErrorPreamble.Length - 1])
            {
                case '.':
                case ';':
                    sb.Append(" ");
                    break;
                
                default:
                    sb.Append(": ");
                    break;
            }
        }
        
        sb.Append(originalMessage ?? DefaultMessage);

        return sb.ToString();
    }

    /// <summary>
    /// Order matters here. The specific ApiBaseException subtypes are tested before the generic
    /// ApiBaseException fallback, and that whole branch comes before the framework exception types.
    /// </summary>
    public virtual bool TryHandleException(ApiErrorHandlingConfig configuration, ActionContext actionContext,
        System.Exception exception, out ObjectResult objectResult)
    {
        // For this family the status code always comes from the exception's HttpCode, replacing
        // whatever the builder set. The text is whatever OptionExt.DefaultValue picks from
        // MessageForUser and Message.
        if (exception is ApiBaseException apiException)
        {
            if (exception is ApiGeneralErrorException)
            {
                objectResult =
                    ErrorResponseBuilder.GeneralError(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            if (exception is ApiNotFoundException)
            {
                objectResult =
                    ErrorResponseBuilder.NotFound(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            if (exception is ApiForbiddenException)
            {
                objectResult =
                    ErrorResponseBuilder.Forbidden(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            if (exception is ApiGoneException)
            {
                objectResult =
                    ErrorResponseBuilder.Gone(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            if (exception is ApiConflictException)
            {
                objectResult =
                    ErrorResponseBuilder.Conflict(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            if (exception is ApiPreconditionFailedException)
            {
                objectResult =
                    ErrorResponseBuilder.PreconditionFailed(FormatMessage(configuration,
                        OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            // This check is reached only when the exception is also an ApiBaseException. It
            // returns the per-field validation errors instead of a formatted message.
            if (exception is DataValidationError dataValidationError)
            {
                objectResult = ErrorResponseBuilder.BadArguments(dataValidationError.ValidationErrors);
                objectResult.StatusCode = apiException.HttpCode;
                return true;
            }

            // Any other ApiBaseException subtype becomes a general error that carries its own
            // HttpCode.
            objectResult =
                ErrorResponseBuilder.GeneralError(FormatMessage(configuration,
                    OptionExt.DefaultValue(apiException.MessageForUser, apiException.Message)));

            objectResult.StatusCode = apiException.HttpCode;
            return true;
        }

        // From here on, the status code is left as the builder set it.
        if (exception is UnauthorizedException unauthorizedException)
        {
            objectResult = ErrorResponseBuilder.Unauthorized(FormatMessage(configuration,
                unauthorizedException.Message ?? "Unauthorized"));
            return true;
        }

        if (exception is UnauthorizedAccessException)
        {
            objectResult = ErrorResponseBuilder.GeneralError(FormatMessage(configuration,
                "Access to resource is denied. See server log for details."));
            return true;
        }

        // Flatten unwraps nested aggregates, so the first inner exception supplies the message. An
        // aggregate with no inner exceptions falls back to DefaultMessage.
        if (exception is AggregateException aggException)
        {
            var ex = aggException.Flatten().InnerExceptions.FirstOrDefault();
            objectResult = ErrorResponseBuilder.GeneralError(FormatMessage(configuration, ex?.Message ?? DefaultMessage));
            return true;
        }

        objectResult = ErrorResponseBuilder.GeneralError(FormatMessage(configuration, exception.Message ?? DefaultMessage));

        return true;
    }
}
