/*
 * Controls scheduled triggers in a server space. It initializes, creates or updates a schedule for
 * a server job, starts a scheduled task and refreshes its next run time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IScheduleController : ITriggerSourceController
{
    Task InitializeAsync(IServerSpace space);
    Task<TriggerDataModel> CreateNewOrUpdate(ServerJob job, SchedulerConfiguration schedulerConfiguration, CancellationToken ct);
    /// <summary>
    /// Both task calls take the task id, the composite trigger source id and the next start time as
    /// a string; starting also takes the schedule.
    /// </summary>
    Task StartScheduledTask(Guid taskId, CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime, ScheduleBase schedule);
    Task RefreshNextRunTime(Guid taskId, CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime);
}
