using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Morph.DataDrivers.RepositoryProviders;
using Morph.Server.Dto;
using Morph.Server.Dto.Error;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.Helper
{
    /// <summary>
    /// Builds the error results of the API: the body is <c>{ "error": { code, message, innererror } }</c>,
    /// the code one of <see cref="ReadableErrorTopCode"/>, and each builder sets the HTTP status its
    /// kind of error stands for (callers may overwrite it on the returned result).
    /// </summary>
    public static class ErrorResponseBuilder
    {
        /// <summary>The body of an error response.</summary>
        public sealed class ErrorResponse
        {
            public Error error { get; set; }
        }

        /// <summary>
        /// The inner error of a bad-arguments response: each field path with its message.
        /// </summary>
        public sealed class FieldErrorsInnerError : InnerError
        {
            public FieldErrorsInnerError()
            {
                code = ReadableErrorTopCode.BadArgument;
            }

            public Dictionary<string, string> fields { get; } = new Dictionary<string, string>();
        }

        private const string MultipleErrorsMessage = "Multiple errors in request";

        private static ObjectResult Build(int statusCode, string code, string message, InnerError innerError = null)
            => new ObjectResult(new ErrorResponse
            {
                error = new Error { code = code, message = message, innererror = innerError }
            })
            {
                StatusCode = statusCode
            };

        /// <summary>
        /// 400 with every model-state error by its key. Without a message, a single error's text is
        /// the message; several errors give "Multiple errors in request".
        /// </summary>
        public static ObjectResult BadArguments(ModelStateDictionary modelState, string message = null)
        {
            if (modelState == null)
            {
                throw new ArgumentNullException(nameof(modelState));
            }

            var inner = new FieldErrorsInnerError();
            foreach (var entry in modelState.Where(x => x.Value != null && x.Value.Errors.Count > 0))
            {
                inner.fields[entry.Key] = string.Join(" ", entry.Value.Errors.Select(ErrorText));
            }

            message ??= inner.fields.Count == 1 ? inner.fields.Values.First() : MultipleErrorsMessage;
            return Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.BadArgument, message, inner);
        }

        /// <summary>
        /// 400 with the message of each field (the first one given for a field). Without a message, a single
        /// error's text is the message; several errors give "Multiple errors in request".
        /// </summary>
        public static ObjectResult BadArguments(IEnumerable<FieldError> errors, string message = null)
        {
            if (errors == null)
            {
                throw new ArgumentNullException(nameof(errors));
            }

            var inner = new FieldErrorsInnerError();
            foreach (var error in errors.Where(x => x != null))
            {
                inner.fields.TryAdd(error.Field ?? string.Empty, error.Message);
            }

            message ??= inner.fields.Count == 1 ? inner.fields.Values.First() : MultipleErrorsMessage;
            return Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.BadArgument, message, inner);
        }

        public static ObjectResult BadArguments(FieldError error, string message = null)
            => BadArguments(new[] { error }, message);

        /// <summary>
        /// The error object of a bad-arguments response for the field errors (as BadArguments gives it); null when
        /// there are none.
        /// </summary>
        public static Error BuildErrorObject(IEnumerable<FieldError> errors)
        {
            var list = (errors ?? throw new ArgumentNullException(nameof(errors))).Where(x => x != null).ToList();
            return list.Count == 0 ? null : ((ErrorResponse)BadArguments(list).Value).error;
        }

        /// <summary>400 for one field whose value can't be used.</summary>
        public static ObjectResult MalformedValue(string fieldName, string message)
        {
            var inner = new FieldErrorsInnerError();
            if (!string.IsNullOrEmpty(fieldName))
            {
                inner.fields[fieldName] = message;
            }

            return Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.BadArgument, message, inner);
        }

        public static ObjectResult GeneralError(string message)
            => Build(StatusCodes.Status500InternalServerError, ReadableErrorTopCode.GeneralError, message);

        public static ObjectResult NotFound(string message)
            => Build(StatusCodes.Status404NotFound, ReadableErrorTopCode.NotFound, message);

        public static ObjectResult Forbidden(string message)
            => Build(StatusCodes.Status403Forbidden, ReadableErrorTopCode.Forbidden, message);

        public static ObjectResult Unauthorized(string message)
            => Build(StatusCodes.Status401Unauthorized, ReadableErrorTopCode.Unauthorized, message);

        public static ObjectResult Conflict(string message)
            => Build(StatusCodes.Status409Conflict, ReadableErrorTopCode.Conflict, message);

        public static ObjectResult Gone(string message)
            => Build(StatusCodes.Status410Gone, ReadableErrorTopCode.Gone, message);

        public static ObjectResult PreconditionFailed(string message)
            => Build(StatusCodes.Status412PreconditionFailed, ReadableErrorTopCode.PreconditionFailed, message);

        /// <summary>
        /// The body and the status for a request that came while the server starts or stops; the
        /// middleware writes them itself.
        /// </summary>
        public static (ErrorResponse, int) ServiceNotReady(string message, string errorCode)
            => (new ErrorResponse
                {
                    error = new Error
                    {
                        code = ReadableErrorTopCode.ServiceNotReady,
                        message = message,
                        innererror = new ServiceNotReadyInnerErrorDto(errorCode)
                    }
                },
                StatusCodes.Status503ServiceUnavailable);

        /// <summary>
        /// "Preamble. Message" (the message alone without a preamble) under SharedConnectorError, the
        /// inner code told by the repository provider's exception.
        /// </summary>
        public static ObjectResult ComposeSharedConnectorsError(string preamble, Exception error)
        {
            if (error == null)
            {
                throw new ArgumentNullException(nameof(error));
            }

            var message = string.IsNullOrEmpty(preamble) ? error.Message : $"{preamble}. {error.Message}";
            var inner = new SharedConnectorInnerErrorDtoBase();
            inner.code = error switch
            {
                WrongWritePasswordException _ => SharedConnectorErrorCode.WrongWritePasswordError,
                AttemptWriteReadOnlyException _ => SharedConnectorErrorCode.AttemptWriteReadOnlyError,
                AlreadyExistsException _ => SharedConnectorErrorCode.AlreadyExistsError,
                RecordNotFoundException _ => SharedConnectorErrorCode.RecordNotFoundError,
                ResyncRequiredException _ => SharedConnectorErrorCode.ResyncRequiredError,
                _ => SharedConnectorErrorCode.UnspecifiedError
            };

            return Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.SharedConnectorError, message, inner);
        }

        public static ObjectResult DataCatalogError(string message, string errorCode)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.DataCatalogError, message,
                DataCatalogInnerErrorDtoBase.FromCode(errorCode));

        public static ObjectResult MutableStateError(string message, string errorCode)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.MutableStateError, message,
                string.IsNullOrEmpty(errorCode) ? null : new InnerError { code = errorCode });

        public static ObjectResult DynamicLicensingError(string message, InnerError innerError)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.DynamicLicensesError, message, innerError);

        public static ObjectResult DeviceAuthError(string message, string errorCode)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.DeviceAuthError, message, new InnerError { code = errorCode });

        public static ObjectResult MetricsError(string message)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.MetricsError, message);

        public static ObjectResult SharedMemoryError(string message)
            => Build(StatusCodes.Status400BadRequest, ReadableErrorTopCode.SharedMemoryError, message);

        /// <summary>404 under SharedMemoryError for a key the shared memory does not hold.</summary>
        public static ObjectResult SharedMemoryKeyMissingError(string message)
            => Build(StatusCodes.Status404NotFound, ReadableErrorTopCode.SharedMemoryError, message,
                new InnerError { code = "KeyMissingError" });

        private static string ErrorText(ModelError error)
            => !string.IsNullOrEmpty(error.ErrorMessage) ? error.ErrorMessage : error.Exception?.Message;
    }
}
