/*
 * Checks task settings shared by scheduled tasks and manual runs. Instead of throwing, it writes
 * messages into a caller-supplied dictionary keyed by field path, so one pass can report several
 * problems. Validate runs the diagnostic-log, retry, run-time-limit and simultaneous-runs checks
 * in turn, and the retry and run-time-limit checks share ValidateTaskTimeSpan for their time
 * values. Entries are assigned by key, so a later write to the same key replaces an earlier
 * message. Parameter names are checked separately through ValidateFlatParameterNames.
 */
using Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using Morph.Server.Dto.V1.Tasks.Parameters;
using Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.WebConsole.DtoBuilders.V1;

namespace Morph.Server.WebConsole.Validators.VLatest;

/// <summary>
/// Validates the configuration shared by scheduled tasks and manual task runs.
/// </summary>
internal static class TaskSharedSettingsValidation
{
    /// <summary>
    /// Error keys are built once when the type initializes and reused by every call.
    /// </summary>
    private static readonly string GroupField = FieldPath.Of("Group");
    private static readonly string SimultaneousRunsField = FieldPath.Of("SimultaneousRuns");

    private static readonly string DiagnosticLogFilePathField = FieldPath.Of(
        "DiagnosticLogConfiguration",
        "FullFilePath");

    private static readonly string DiagnosticLogTypeField = FieldPath.Of(
        "DiagnosticLogConfiguration",
        "Type");

    private static readonly string RetryTypeField = FieldPath.Of(
        "RetryOnFailure",
        "RetryType");

    private static readonly string RetryDelayTimeField = FieldPath.Of(
        "RetryOnFailure",
        "RetryDelayTime");

    private static readonly string RetryTimesField = FieldPath.Of(
        "RetryOnFailure",
        "RetryTimes");

    private static readonly string RunTimeLimitField = FieldPath.Of("RunTimeLimit");

    private static readonly string RunTimeLimitTypeField = FieldPath.Of(
        "RunTimeLimit",
        "LimitType");

    private const string RequiredFieldError = "Required field";
    private const string UnknownValueError = "Unknown value";

    /// <summary>
    /// Validates task settings shared by both scheduled tasks and manual task runs.
    /// </summary>
    /// <param name="diagnosticLogConfiguration">Diagnostic logging settings.</param>
    /// <param name="retryOnFailure">Retry-on-failure settings.</param>
    /// <param name="runTimeLimit">Run-time-limit settings.</param>
    /// <param name="simultaneousRuns">Maximum number of simultaneous runs.</param>
    /// <param name="group">Task group.</param>
    /// <param name="dict">Validation error dictionary.</param>
    public static void Validate(
        TaskDiagnosticLogConfigurationUpdateDto? diagnosticLogConfiguration,
        TaskRetryOnFailureConfigDto? retryOnFailure,
        TaskRunTimeLimitConfigDto? runTimeLimit,
        int? simultaneousRuns,
        string? group,
        Dictionary<string, string> dict)
    {
        ValidateDiagnosticLog(diagnosticLogConfiguration, dict);
        ValidateRetryOnFailure(retryOnFailure, dict);
        ValidateRunTimeLimit(runTimeLimit, dict);
        ValidateSimultaneousRuns(simultaneousRuns, dict);

        // Only length is checked here: null passes, 100 characters pass, and 101 characters are
        // too long.
        if (group != null && group.Length > 100)
        {
            dict[GroupField] = "Too long";
        }
    }

    /// <summary>
    /// Validates flat parameter names: required, no <c>{</c>/<c>}</c>, unique.
    /// </summary>
    /// <param name="parameters">Flat parameter list.</param>
    /// <param name="fieldPrefix">Field-path prefix for error keys.</param>
    /// <param name="dict">Validation error dictionary.</param>
    public static void ValidateFlatParameterNames(
        List<SerializedParameterDto>? parameters,
        string fieldPrefix,
        Dictionary<string, string> dict)
    {
        if (parameters == null)
        {
            return;
        }

        // Names are compared ordinally, so "Id" and "id" are distinct.
        var names = new HashSet<string>(StringComparer.Ordinal);

        for (int i = 0; i < parameters.Count; i++)
        {
            var p = parameters[i];

            // A null entry gets one error on its item key and is skipped, and the remaining
            // entries are still checked.
            if (p == null!)
            {
                dict[FieldPath.Item(fieldPrefix, i)] = RequiredFieldError;
                continue;
            }

            string nameField = FieldPath.Item(fieldPrefix, i, "Name");

            if (string.IsNullOrWhiteSpace(p.Name))
            {
                dict[nameField] = RequiredFieldError;
            }
            else if (p.Name.Contains("{") || p.Name.Contains("}"))
            {
                dict[nameField] = "Special characters { and } are disallowed";
            }

            // This check runs even for names that already failed. A second entry with the same bad
            // name therefore has its earlier message replaced by "Already used", while the first
            // occurrence keeps its own error.
            if (names.Contains(p.Name))
            {
                dict[nameField] = "Already used";
            }
            else
            {
                names.Add(p.Name);
            }
        }
    }

    private static void ValidateDiagnosticLog(
        TaskDiagnosticLogConfigurationUpdateDto? diagnosticLog,
        Dictionary<string, string> dict)
    {
        if (diagnosticLog == null)
        {
            return;
        }

        // Matching is exact and case-sensitive, so "disabled" or a null type falls to default and
        // is reported as unknown. A null configuration is not checked at all.
        switch (diagnosticLog.Type)
        {
            case "Disabled":
                return;

            // A file path is required only for this type.
            case "FlushInfoFile":
                if (string.IsNullOrWhiteSpace(diagnosticLog.FullFilePath))
                {
                    dict[DiagnosticLogFilePathField] = RequiredFieldError;
                    return;
                }

                break;

            default:
                dict[DiagnosticLogTypeField] = UnknownValueError;
                break;
        }
    }

    private static void ValidateRetryOnFailure(
        TaskRetryOnFailureConfigDto? retryOnFailure,
        Dictionary<string, string> dict)
    {
        // A missing configuration counts as None. IsDefined catches integer values cast to the
        // enum that match no member.
        var retryType = retryOnFailure?.RetryType ?? TaskOnFailureRetryTypeDto.None;

        if (!Enum.IsDefined(retryType))
        {
            dict[RetryTypeField] = UnknownValueError;
            return;
        }

        if (retryType == TaskOnFailureRetryTypeDto.None)
        {
            return;
        }

        // retryType can only be non-None when retryOnFailure is non-null, so the null-forgiving
        // access holds. Defined types other than None and this one get no further checks.
        if (retryType == TaskOnFailureRetryTypeDto.BySpecifiedCountAndDelay)
        {
            ValidateTaskTimeSpan(
                retryOnFailure!.RetryDelayTime,
                RetryDelayTimeField,
                "Can't exceed 24 days.",
                TimeSpan.FromSeconds(1),
                dict);

            // A missing count reads as 0 and gets "Is less than one."; valid counts are 1 through
            // 5.
            if (retryOnFailure.RetryTimes.GetValueOrDefault() < 1)
            {
                dict[RetryTimesField] = "Is less than one.";
            }
            else if (retryOnFailure.RetryTimes.GetValueOrDefault() > 5)
            {
                dict[RetryTimesField] = "Is more than five.";
            }
        }
    }

    private static void ValidateRunTimeLimit(
        TaskRunTimeLimitConfigDto? runTimeLimit,
        Dictionary<string, string> dict)
    {
        var limitType = runTimeLimit?.LimitType ?? TaskRunTimeLimitTypeDto.None;

        if (!Enum.IsDefined(limitType))
        {
            dict[RunTimeLimitTypeField] = UnknownValueError;
            return;
        }

        if (limitType == TaskRunTimeLimitTypeDto.None)
        {
            return;
        }

        // As with retries, a non-None type implies runTimeLimit is non-null. Both timeout kinds
        // use the engine's minimum timeout, and any other defined type is accepted without a time
        // check.
        switch (limitType)
        {
            case TaskRunTimeLimitTypeDto.TimeoutSuccess:
            case TaskRunTimeLimitTypeDto.TimeoutError:
                ValidateTaskTimeSpan(
                    runTimeLimit!.TaskTimeSpan,
                    RunTimeLimitField,
                    "The task timeout can't exceed 24 days.",
                    Morph.Engine.RunSessionConfig.MinimumTimeout,
                    dict);
                break;
        }
    }

    private static void ValidateTaskTimeSpan(
        TaskTimeSpanDto? timeSpan,
        string fieldPrefix,
        string tooLongError,
        TimeSpan minimumTimeout,
        Dictionary<string, string> dict)
    {
        string valueField = FieldPath.Of(fieldPrefix, "Value");

        // Each call stops at its first problem, so it adds at most one entry.
        if (timeSpan?.Value == null)
        {
            dict[valueField] = RequiredFieldError;
            return;
        }

        if (!Enum.IsDefined(timeSpan.Measurement))
        {
            dict[FieldPath.Of(fieldPrefix, "Measurement")] = UnknownValueError;
            return;
        }

        // If the value cannot become a TimeSpan, the caller's too-long message is recorded.
        // Otherwise the span is compared with the minimum: for example, 0 seconds against a
        // 1-second minimum gives "Value must be greater than or equal to 1 seconds."
        var taskTimeSpan = TaskTimeSpanDtoMapper.BuildTaskTimeSpan(timeSpan);

        if (!taskTimeSpan.IsConvertableIntoTimespan())
        {
            dict[valueField] = tooLongError;
        }
        else if (taskTimeSpan.ToTimespan() < minimumTimeout)
        {
            dict[valueField] = $"Value must be greater than or equal to {minimumTimeout.TotalSeconds} seconds.";
        }
    }

    private static void ValidateSimultaneousRuns(
        int? simultaneousRuns,
        Dictionary<string, string> dict)
    {
        if (simultaneousRuns == null)
        {
            return;
        }

        // -1 means unlimited and other accepted values run from 1 to 10, so 0, -2 and 11 are
        // rejected; null skips the check.
        if (simultaneousRuns.Value != -1
            && (simultaneousRuns.Value < 1 || simultaneousRuns.Value > 10))
        {
            dict[SimultaneousRunsField] = "Must be -1 (unlimited) or between 1 and 10";
        }
    }
}
