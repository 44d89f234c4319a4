/*
 * Checks a Python task start request against the task's Python config and returns the problems as
 * a list of FieldErrors, which is empty when the request passes. An UploadContextId is rejected
 * outright. Each job parameter is then looked up by name among the task's defined parameters, and
 * only defined Date parameters get a format check.
 */
namespace Morph.Server.WebConsole.Validators.VLatest
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Morph.Scheduler;
    using Morph.Server.Dto.V1.Computations;
    using Morph.Server.FSLogic;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.Exceptions;

    /// <summary>
    /// Start-time checks for Python tasks: UploadContextId is unsupported for Python
    /// tasks, every passed parameter must be defined on the task, and Date
    /// parameters must be in yyyy-MM-dd format. Item-path keys are built with
    /// FieldPath.Item.
    /// </summary>
    public static class PythonTaskStartValidator
    {
        private static readonly string UploadContextIdField = FieldPath.Of("UploadContextId");

        private static readonly string TaskParametersField = FieldPath.Of("TaskParameters");

        public static List<FieldError> Validate(PythonConfig python, TaskStartRequestDto request, List<JobParameter> jobParameters)
        {
            var errors = new List<FieldError>();

            if (!string.IsNullOrEmpty(request.UploadContextId))
            {
                errors.Add(new FieldError(
                    UploadContextIdField,
                    "Upload context is not supported for Python tasks.",
                    FieldErrorType.Generic));
            }

            // Names match case-sensitively, and two definitions with the same name would make
            // ToDictionary throw.
            var definitions = python.Parameters.ToDictionary(p => p.Name, p => p, StringComparer.Ordinal);

            // Error keys use the position in jobParameters, so index 2 gives
            // taskParameters.$2.name.
            for (var i = 0; i < jobParameters.Count; i++)
            {
                var parameter = jobParameters[i];
                // A null name is looked up as the empty string, because Dictionary rejects a null
                // key.
                if (!definitions.TryGetValue(parameter.Name ?? string.Empty, out var definition))
                {
                    errors.Add(new FieldError(
                        FieldPath.Item(TaskParametersField, i, "Name"),
                        $"Parameter '{parameter.Name}' is not defined on the task.",
                        FieldErrorType.Generic));
                    // An undefined parameter gets no value check.
                    continue;
                }

                // The format is exact and uses the invariant culture, so it needs a four-digit
                // year and a two-digit month and day. A one-digit month or a null value fails.
                if (definition is MorphParameterDate &&
                    !DateTime.TryParseExact(parameter.Value ?? string.Empty, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    errors.Add(new FieldError(
                        FieldPath.Item(TaskParametersField, i, "Value"),
                        "Must be a date in yyyy-MM-dd format",
                        FieldErrorType.Generic));
                }
            }

            return errors;
        }
    }
}
