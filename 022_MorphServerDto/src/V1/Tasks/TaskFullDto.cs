/*
 * Carries a task's full state as JSON: identity, project file, parameters, schedules, run options
 * and triggers, each bound to a fixed key by JsonProperty. Run-time limit, retry and diagnostic
 * log start as no limit, no retry and a disabled log. As a result, an object deserialized from
 * JSON that omits those keys still holds a usable value rather than null. Parameters and Schedules
 * are filled in the constructor. Group and Triggers stay nullable and may be absent.
 */
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Newtonsoft.Json;
using DiagnosticLogDto = Morph.Server.Dto.V1.Tasks.DiagnosticLog;
using RetryOnFailureDto = Morph.Server.Dto.V1.Tasks.RetryOnFailure;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using TaskTriggersDto = Morph.Server.Dto.V1.Tasks.TaskTriggers;

namespace Morph.Server.Dto.V1.Tasks;

/// <summary>
///     DTO of <see cref="Morph.Server.Sdk.Model.MorphTask" />.
/// </summary>
public class TaskFullDto
{
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("projectFile")]
    public string ProjectFile { get; set; } = string.Empty;

    [JsonProperty("parameters")]
    public TaskProjectParameterDto[] Parameters { get; set; }

    [JsonProperty("schedules")]
    public ScheduleBaseDto[] Schedules { get; set; }

    [JsonProperty("note")]
    public string Note { get; set; } = string.Empty;

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("reloadWebhookUrl")]
    public string ReloadWebhookUrl { get; set; } = "";

    [JsonProperty("generateReport")]
    public bool GenerateReport { get; set; }

    [JsonProperty("isGetTriggerEnabled")]
    public bool IsGetTriggerEnabled { get; set; }

    [JsonProperty("isRunnable")]
    public bool IsRunnable { get; set; }

    [JsonProperty("nextRunText")]
    public string NextRunText { get; set; } = "";

    /// <summary>
    ///     Determines whether to manually provide parameters when firing a task.
    /// </summary>
    [JsonProperty("promptParameters")]
    public bool PromptParameters { get; set; }

    [JsonProperty("simultaneousRuns")]
    public int SimultaneousRuns { get; set; }

    [JsonProperty("runTimeLimit")]
    public RunTimeLimitDto.TaskRunTimeLimitConfigDto RunTimeLimit { get; set; } =
        RunTimeLimitDto.TaskRunTimeLimitConfigDto.NoLimit();

    [JsonProperty("retryOnFailure")]
    public RetryOnFailureDto.TaskRetryOnFailureConfigDto RetryOnFailure { get; set; } =
        RetryOnFailureDto.TaskRetryOnFailureConfigDto.NoRetry();

    [JsonProperty("diagnosticLogConfiguration")]
    public DiagnosticLogDto.TaskDiagnosticLogConfigurationDto DiagnosticLogConfiguration { get; set; } =
        new DiagnosticLogDto.TaskDiagnosticLogConfigurationDto(
            new DiagnosticLogDto.TaskDiagnosticLogConfigurationDetailsDto.Disabled());

    [JsonProperty("acceptsUploads")]
    public bool AcceptsUploads { get; set; }

    [JsonProperty("group")]
    public string? Group { get; set; }

    /// <summary>
    /// Nullable, unlike Schedules, so a task may carry no trigger array at all.
    /// </summary>
    [JsonProperty("triggers")]
    public TaskTriggersDto.TriggerBaseDto[]? Triggers { get; set; }

    public TaskFullDto()
    {
        // Parameters also starts empty, so callers can enumerate it without a null check when the
        // JSON has no "parameters" key.
        Parameters = [];
        // Starts with an empty schedule array.
        Schedules = [];
    }
}
