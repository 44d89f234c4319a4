/*
 * A bad-request (400) exception that collects errors per field in ModelState and per parameter in
 * ParametersState, each keyed by name and holding a list of messages. Errors come in through the
 * constructors, one of which rebuilds both maps from a ValidationErrorResponse, or through
 * AddModelError and AddParameterError, which append to an existing entry rather than replace it.
 * HasErrors reports whether either map holds anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.JsonPatch;

namespace Morph.WebHook.ApiModels.Exceptions
{
    public class ValidationException : HttpApiException
    {
        public const string DefaultMessage = "Some fields have incorrect values.";

        public ConcurrentDictionary<string, ValidationErrorDto> ModelState { get; private set; } =
            new ConcurrentDictionary<string, ValidationErrorDto>();
        
        public ConcurrentDictionary<string, ParameterErrorDto> ParametersState { get; private set; } =
            new ConcurrentDictionary<string, ParameterErrorDto>();

        public ValidationException(string message) 
            : base(HttpStatusCode.BadRequest, message)
        {
        }

        public ValidationException(ValidationErrorResponse validationErrorResponse) : base(HttpStatusCode.BadRequest, validationErrorResponse.Message)
        {

            if(validationErrorResponse.ValidationErrors != null)
            {
                // Each entry is keyed by its Field, so duplicate Field values make this
                // constructor throw ArgumentException and a null Field throws
                // ArgumentNullException.
                ModelState = new ConcurrentDictionary<string, ValidationErrorDto>(validationErrorResponse.ValidationErrors
                    .Select(m => new KeyValuePair<string, ValidationErrorDto>(m.Field, m))
                );
            }

            if(validationErrorResponse.ParameterErrors != null)
            {
                // Parameter errors are rebuilt the same way, keyed by ParameterName under the same
                // duplicate and null-key rules.
                ParametersState = new ConcurrentDictionary<string, ParameterErrorDto>(validationErrorResponse.ParameterErrors
                    .Select(m => new KeyValuePair<string, ParameterErrorDto>(m.ParameterName, m))
                );
            }
        }

        public ValidationException(string message, string field, string fieldErrorMessage) : base(HttpStatusCode.BadRequest, message)
        {
            AddModelError(field, fieldErrorMessage);
        }

        public ValidationException(string field, string fieldErrorMessage) : base(
            HttpStatusCode.BadRequest, DefaultMessage)
        {
            AddModelError(field ,fieldErrorMessage);
        }

        public void AddModelError(string field, string fieldErrorMessage)
        {
            // The first error for a field creates a new DTO and later ones append to its
            // ErrorsMessages, so two calls for "Email" leave one entry with two messages. The
            // field must not be null, because dictionary keys cannot be null.
            ModelState.AddOrUpdate(field, f => new ValidationErrorDto(field, fieldErrorMessage), (f, dto) =>
            {
                dto.ErrorsMessages.Add(fieldErrorMessage);
                return dto;
            });
        }

        public void AddParameterError(string parameterName, string parameterErrorMessage)
        {
            // A null name is filed under the empty string, because the dictionary rejects null
            // keys.
            if (parameterName == null)
            {
                parameterName = string.Empty;
            }
            ParametersState.AddOrUpdate(parameterName, f => new ParameterErrorDto(parameterName, parameterErrorMessage), (f, dto) =>
            {
                dto.ErrorMessages.Add(parameterErrorMessage);
                return dto;
            });
        }

        public bool HasErrors()
        {
            return !ModelState.IsEmpty || !ParametersState.IsEmpty;
        }

        /// <summary>
        /// Copies every field error of ex under one parameter name. With messageTransformer "{0}:
        /// {1}", the field "Email" and the error "Required" become "Email: Required".
        /// </summary>
        public void AddParameterError(string parameterName, ValidationException ex, string messageTransformer = null)
        {
            foreach (var m in ex.ModelState.Values)
            {
                foreach (var error in m.ErrorsMessages)
                {
                    AddParameterError(parameterName, messageTransformer != null ? string.Format(CultureInfo.InvariantCulture, messageTransformer, m.Field, error) : error);
                }
            }
        }

        /// <summary>
        /// To be used as error handler for ASP.NET
        /// </summary>
        /// <example>
        /// options.Setup(
        ///     patch.Patch(request.Changes, ValidationException.JsonPatchErrorHandler)
        /// );
        /// </example>
        public static void JsonPatchErrorHandler(JsonPatchError error)
        {
            throw new ValidationException("Patch document failed", "JsonPatchDocument", error.ErrorMessage);
        }

        public void RemoveFieldPrefix(string prefix) {
            foreach (var m in ModelState.Values) {
                // Only the Field property changes, and the dictionary keys keep the prefixed name.
                // With the prefix "order", "Order.Name" becomes "Name" because case is ignored,
                // while "orderId" and "Order" are left as they are.
                if (m.Field.StartsWith(prefix + ".", StringComparison.OrdinalIgnoreCase)) {
                    m.Field = m.Field.Substring(prefix.Length + 1);
                }
            }
        }
    }
}
