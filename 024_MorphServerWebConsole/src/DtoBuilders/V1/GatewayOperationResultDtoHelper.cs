/*
 * An extension method that turns a gateway operation result into an ASP.NET Core action result. On
 * success it hands the payload to the caller's async converter. On a generic error it maps two
 * known task-binding exceptions to field errors on TaskId or SpaceName, and any other exception to
 * a general error that carries the exception message. On validation errors it uses the caller's
 * optional converter, or else builds a general error from the first failing field.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.WebConsole.Helper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.FSharp.Core;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public static class GatewayOperationResultDtoHelper
    {
        public static async Task<IActionResult> ToActionResultAsync<TPayload>(
            this GatewayOperationResult<TPayload> result,
            Func<TPayload, Task<IActionResult>> payloadConverter,
            FSharpOption<Func<ValidationError[], IActionResult>> validationErrorsConverter = null)
        {
            switch (result)
            {
                case GatewayOperationResult<TPayload>.Ok ok:
                    return await payloadConverter(ok.result);
                case GatewayOperationResult<TPayload>.GenericError genericError:
                    switch (genericError.ex)
                    {
                        // Each of these exceptions becomes a bad-arguments response with a field
                        // error, so the client can tell which request field was wrong; the
                        // exception message is reused as the field's text.
                        case WrongReactiveTaskException e:
                            return ErrorResponseBuilder.BadArguments(
                                new FieldError("TaskId", e.Message, FieldErrorType.ValidationError));
                        case MissingSpaceReactiveTaskException e:
                            return ErrorResponseBuilder.BadArguments(
                                new FieldError("SpaceName", e.Message, FieldErrorType.ValidationError));
                        default:
                            return ErrorResponseBuilder.GeneralError(genericError.ex.Message);
                    }
                case GatewayOperationResult<TPayload>.ValidationError validationError:
                    // With the option at None, which is the null default, only the first field's
                    // first message is reported; for example, field Name with errors ["too long"]
                    // gives "Field Name: too long", a field with no messages gives "Field Name: ",
                    // and an empty error list gives "Wrong request".
                    return validationErrorsConverter.Match(x => x(validationError.errors),
                        () =>
                        {
                            var validationErrorFirst = validationError.errors.FirstOrDefault();

                            return validationErrorFirst != null
                                ? ErrorResponseBuilder.GeneralError(
                                    $"Field {validationErrorFirst.field}: {validationErrorFirst.errors.FirstOrDefault()}"
                                )
                                : ErrorResponseBuilder.GeneralError(
                                    "Wrong request"
                                );
                        }
                    );
                // Any other result case throws NotSupportedException instead of producing a
                // response.
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
