/*
 * Schedule trigger shape and its run status. The trigger fixes both TriggerKind and TriggerType to
 * Scheduler and rejects a schedule whose type string names NoSchedule; a missing schedule passes
 * validation and is omitted from the JSON.
 */
using System.ComponentModel.DataAnnotations;

using Morph.Server.Dto.V1.Tasks.Schedules;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class ScheduleTriggerDto : TriggerBaseDto, IValidatableObject
{
    [JsonProperty("schedule", NullValueHandling = NullValueHandling.Ignore)]
    public ScheduleBaseDto Schedule { get; set; }

    [JsonProperty("status")]
    public SchedulerStatusDto Status { get; set; }

    public override TriggerKindDto TriggerKind => TriggerKindDto.Scheduler;

    public override TriggerTypeDto TriggerType { get; } = TriggerTypeDto.Scheduler;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // ScheduleType is compared as a string with the enum member's name, so only that exact
        // spelling is caught; a null Schedule makes the comparison false.
        if (Schedule?.ScheduleType == nameof(ScheduleTypeDto.NoSchedule))
        {
            yield return new ValidationResult("No Schedule is not allowed", [nameof(Schedule)]);
        }
    }
}

public sealed class SchedulerStatusDto
{
    [JsonProperty("lastTriggered")]
    public DateTime? LastTriggered { get; set; }

    [JsonProperty("nextRunTimeStr")]
    public string NextRunTimeStr { get; set; }

    [JsonProperty("nextRunTime")]
    public DateTime? NextRunTime { get; set; }
}
