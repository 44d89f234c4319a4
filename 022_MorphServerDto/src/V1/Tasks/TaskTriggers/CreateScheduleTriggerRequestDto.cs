/*
 * Request bodies for creating or updating a schedule trigger; both add a schedule payload to the
 * shared trigger request fields.
 */
using Morph.Server.Dto.V1.Tasks.Schedules;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class CreateScheduleTriggerRequestDto : CreateTriggerRequestBaseDto
{

    public ScheduleUpdateDto Schedule { get; set; }
}

public sealed class UpdateTriggerSchedulerRequestDto : CreateTriggerRequestBaseDto
{
    public ScheduleUpdateDto Schedule { get; set; }
}
