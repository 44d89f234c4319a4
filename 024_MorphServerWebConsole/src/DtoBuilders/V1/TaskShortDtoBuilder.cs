/*
 * Flattens a scheduler ServerJob and its trigger records into the short task DTO sent to the web
 * console. ToDto copies scalar fields straight across and wraps the single schedule in a
 * one-element array. It converts the run-time limit through BuildRunTimeLimitDto, which calls
 * BuildTaskTimeSpanDto for the span, and maps each trigger through the injected mapper. Both
 * private helpers throw on null and on any subclass they do not recognise.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;
using System.Linq;

using Morph.Scheduler;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Server.Dto.V1.Tasks.TaskTriggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;
using Morph.Server.WebConsole.DtoBuilders.V1.Triggers;

using static Morph.FSContracts.OptionExt;

public static class TaskShortDtoBuilder
{
    public static TaskShortDto ToDto
    (
        ITriggerDtoMapper triggerDtoMapper,
        ServerJob job,
        int currentComputationsCount,
        TriggerDataModel[] triggers
    )
    {
        if (job == null)
        {
            throw new ArgumentNullException(nameof(job));
        }

        // Enabled is the negation of IsDisabled. Schedules always holds exactly one entry, built
        // from job.Schedule. IsRunnable depends on the caller-supplied count of computations
        // currently running. A null triggers array makes the LINQ Select throw
        // ArgumentNullException, while an empty one yields an empty Triggers array.
        var taskShortDto = new TaskShortDto
        {
            Enabled = !job.IsDisabled,
            GenerateReport = job.GenerateReport,
            Id = job.ID,
            ProjectFile = job.ProjectPath,
            Note = job.Note,
            IsGetTriggerEnabled = job.IsGetTriggerEnabled,
            PromptParameters = job.PromptParameters,
            Schedules = new ScheduleBaseDto[]
            {
                ScheduleDtoBuilder.ToDto(job.Schedule),
            },
            Name = job.ProjectName,
            RunTimeLimit = BuildRunTimeLimitDto(job.TaskRunTimeLimit),
            NextRunText = job.NextRunText,
            IsRunnable = job.IsRunnable(currentComputationsCount),
            Group = job.Group.OptionMap(x => x.AsString()).NoneAsEmptyString(),
            Triggers =
                triggers.Select(x =>
                        triggerDtoMapper.ToDto(TriggerSegmentDto.None, x))
                    .ToArray(),
        };

        return taskShortDto;
    }

    private static TaskTimeSpanDto BuildTaskTimeSpanDto(TaskTimeSpan taskTimeSpan)
    {
        if (taskTimeSpan == null)
        {
            throw new ArgumentNullException(nameof(taskTimeSpan));
        }

        // Type tests over the span subclasses run in order. Seconds, Minutes and Hours copy their
        // numeric value unchanged with the matching measurement, and anything else reaches the
        // NotSupportedException below.
        if (taskTimeSpan is TaskTimeSpan.Seconds secondsV)
        {
            return new TaskTimeSpanDto { Measurement = TaskRunTimeLimitMeasurementDto.Seconds, Value = secondsV.value };
        }

        if (taskTimeSpan is TaskTimeSpan.Minutes minutesV)
        {
            return new TaskTimeSpanDto { Measurement = TaskRunTimeLimitMeasurementDto.Minutes, Value = minutesV.value };
        }

        if (taskTimeSpan is TaskTimeSpan.Hours hoursV)
        {
            return new TaskTimeSpanDto { Measurement = TaskRunTimeLimitMeasurementDto.Hours, Value = hoursV.value };
        }

        throw new NotSupportedException();
    }

    private static TaskRunTimeLimitConfigDto BuildRunTimeLimitDto(TaskRunTimeLimitBase taskRunTimeLimit)
    {
        if (taskRunTimeLimit == null)
        {
            throw new ArgumentNullException(nameof(taskRunTimeLimit));
        }

        // A no-limit configuration carries no span. Cancel-after and fail-after differ only in
        // LimitType, and both convert their span with BuildTaskTimeSpanDto, so a span of an
        // unhandled kind throws from there.
        if (taskRunTimeLimit is TaskRunTimeNoLimit)
        {
            return TaskRunTimeLimitConfigDto.NoLimit();
        }

        if (taskRunTimeLimit is TaskRunTimeCancelAfter taskRunTimeCancelAfterV)
        {
            return new TaskRunTimeLimitConfigDto
            {
                LimitType = TaskRunTimeLimitTypeDto.CancelAfter,
                TaskTimeSpan = BuildTaskTimeSpanDto(taskRunTimeCancelAfterV.TaskTimeSpan),
            };
        }

        if (taskRunTimeLimit is TaskRunTimeFailAfter taskRunTimeFailAfterV)
        {
            return new TaskRunTimeLimitConfigDto
            {
                LimitType = TaskRunTimeLimitTypeDto.FailAfter,
                TaskTimeSpan = BuildTaskTimeSpanDto(taskRunTimeFailAfterV.TaskTimeSpan),
            };
        }

        throw new NotSupportedException();
    }
}
