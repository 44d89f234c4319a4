using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;

namespace Morph.Server.FSLogic.WebHooks.Executors;

/// <summary>
/// Helpers for validation error handling.
/// </summary>
[AutoOpen]
public static class ValidationHelpers
{
    /// <summary>
    /// Extracts field errors (primarily for call params validations, however, could be used for configuration class as well)
    /// </summary>
    /// <param name="validationEx">An exception instance</param>
    /// <returns>Field errors map</returns>
    public static FSharpMap<string, string> extractValidationInfo(ValidationException validationEx)
    {
        // Map.ofSeq keeps the last value for a repeated key, so a parameter error replaces a model
        // error under the same exact-case name.
        return MapModule.OfSeq(ValidationErrorSeq(validationEx));
    }

    /// <summary>
    /// Yields model errors first, then parameter errors, one pair per field; either collection may
    /// be null and is then skipped.
    /// </summary>
    private static IEnumerable<Tuple<string, string>> ValidationErrorSeq(ValidationException validationEx)
    {
        if (validationEx.ModelState is not null)
        {
            foreach (var kp in validationEx.ModelState)
            {
                ValidationErrorDto args = kp.Value;
                // Only the first message per field is kept; a field with no messages falls back to
                // the exception's own message.
                var errMsg = args.ErrorsMessages.Count > 0 ? args.ErrorsMessages[0] : validationEx.Message;
                yield return new Tuple<string, string>(kp.Key, errMsg);
            }
        }

        if (validationEx.ParametersState is not null)
        {
            foreach (var kp in validationEx.ParametersState)
            {
                ParameterErrorDto args = kp.Value;
                var errMsg = args.ErrorMessages.Count > 0 ? args.ErrorMessages[0] : validationEx.Message;
                yield return new Tuple<string, string>(kp.Key, errMsg);
            }
        }
    }

    /// <summary>
    /// Extracts error message for specific field
    /// </summary>
    /// <param name="fieldErrors">Errors map</param>
    /// <param name="fieldName">Field name</param>
    /// <returns>Field error message</returns>
    public static FSharpOption<string> tryGetFieldError(FSharpMap<string, string> fieldErrors, string fieldName)
    {
        // A linear scan rather than a map lookup, because map keys compare case-sensitively; when
        // keys differ only in case, the first in the map's key order wins.
        foreach (var kv in fieldErrors)
        {
            if (kv.Key.Equals(fieldName, StringComparison.OrdinalIgnoreCase))
            {
                return FSharpOption<string>.Some(kv.Value);
            }
        }

        return FSharpOption<string>.None;
    }

    /// <summary>
    /// Tries to find spec error message by list of possible param names
    /// </summary>
    /// <param name="fieldErrors">Errors map</param>
    /// <param name="fieldNames">Possible errors map, the first found returns</param>
    /// <returns>Error message</returns>
    public static FSharpOption<string> tryFindFieldError(FSharpMap<string, string> fieldErrors, FSharpList<string> fieldNames)
    {
        // Names are tried in list order, so earlier names take priority; an empty list yields
        // None.
        foreach (var fieldName in fieldNames)
        {
            var result = tryGetFieldError(fieldErrors, fieldName);
            // FSharpOption None is represented as null, so this check means "found".
            if (result is not null)
            {
                return result;
            }
        }

        return FSharpOption<string>.None;
    }
}
