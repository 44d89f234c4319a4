/*
 * Carries the editable fields of a task in an update request. PromptParameters and
 * SimultaneousRuns are nullable, so a client may leave them unset. Run-time limit, retry and
 * diagnostic log settings default to no limit, no retry and a fresh update object when not
 * supplied.
 */
using DiagnosticLogDto = Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using RetryOnFailureDto = Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;

namespace Morph.Server.Dto.V1.Tasks;

public class TaskUpdateRequestDto
{
    /// <summary>
    /// A list of serialized parameter objects, unlike the TaskProjectParameterDto array that
    /// TaskFullDto returns.
    /// </summary>
    public List<Parameters.SerializedParameterDto>? Parameters { get; set; }
    public bool GenerateReport { get; set; }

    public bool IsGetTriggerEnabled { get; set; }

    /// <summary>
    ///     Determines whether to manually provide parameters when firing a task.
    ///     When "promptParameters" is provided as null, then use a default value.
    /// </summary>
    public bool? PromptParameters { get; set; }

    public int? SimultaneousRuns { get; set; }

    public string ProjectFile { get; set; } = string.Empty;

    public string Note { get; set; } = string.Empty;

    public RunTimeLimitDto.TaskRunTimeLimitConfigDto RunTimeLimit { get; set; } =
        RunTimeLimitDto.TaskRunTimeLimitConfigDto.NoLimit();

    public RetryOnFailureDto.TaskRetryOnFailureConfigDto RetryOnFailure { get; set; } =
        RetryOnFailureDto.TaskRetryOnFailureConfigDto.NoRetry();

    public DiagnosticLogDto.TaskDiagnosticLogConfigurationUpdateDto DiagnosticLogConfiguration { get; set; } =
        new();

    public string? Group { get; set; }
}
