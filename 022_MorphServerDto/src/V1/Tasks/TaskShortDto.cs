using Morph.Server.Dto.V1.Tasks.Schedules;
using Newtonsoft.Json;
using RunTimeLimitDto = Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using TaskTriggersDto = Morph.Server.Dto.V1.Tasks.TaskTriggers;

namespace Morph.Server.Dto.V1.Tasks;

/// <summary>
///     DTO of <see cref="Morph.Server.Sdk.Model.MorphTask" /> without properties that aren't needed in UI in the Tasks
///     list.
/// </summary>
public class TaskShortDto
{
    /// <summary>
    /// Shares JSON names with TaskFullDto, so the same client model can read both shapes.
    /// </summary>
    [JsonProperty("id")]
    public Guid Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("projectFile")]
    public string ProjectFile { get; set; } = string.Empty;

    [JsonProperty("schedules")]
    public ScheduleBaseDto[] Schedules { get; set; }

    [JsonProperty("note")]
    public string Note { get; set; } = string.Empty;

    [JsonProperty("enabled")]
    public bool Enabled { get; set; }

    [JsonProperty("generateReport")]
    public bool GenerateReport { get; set; }

    [JsonProperty("isGetTriggerEnabled")]
    public bool IsGetTriggerEnabled { get; set; }

    [JsonProperty("isRunnable")]
    public bool IsRunnable { get; set; }

    /// <summary>
    ///     Determines whether to manually provide parameters when firing a task.
    /// </summary>
    [JsonProperty("promptParameters")]
    public bool PromptParameters { get; set; }

    [JsonProperty("nextRunText")]
    public string NextRunText { get; set; } = "";

    [JsonProperty("runTimeLimit")]
    public RunTimeLimitDto.TaskRunTimeLimitConfigDto RunTimeLimit { get; set; } =
        RunTimeLimitDto.TaskRunTimeLimitConfigDto.NoLimit();

    [JsonProperty("group")]
    public string? Group { get; set; }

    [JsonProperty("triggers")]
    public TaskTriggersDto.TriggerBaseDto[]? Triggers { get; set; }

    /// <summary>
    /// Starts with an empty schedule array, matching TaskFullDto, so the list view never sends null
    /// schedules.
    /// </summary>
    public TaskShortDto()
    {
        Schedules = [];
    }
}
