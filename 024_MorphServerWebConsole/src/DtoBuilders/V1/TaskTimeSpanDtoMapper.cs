/*
 * Converts run-time limit spans between the scheduler's TaskTimeSpan union and TaskTimeSpanDto, in
 * both directions. BuildTaskTimeSpanDto tests each union case in turn. BuildTaskTimeSpan switches
 * on the DTO's measurement and reads the numeric value only for the cases that need one. The None
 * case maps to Measurement None with Value 0 and back to TaskTimeSpan.None, so it survives a round
 * trip.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1;

using System;
using Microsoft.FSharp.Core;

using Morph.Scheduler;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.FSLogic.Models;
using Morph.Server.Dto.V1.Tasks;
using Morph.Server.Dto.V1.Tasks.RunTimeLimit;

public static class TaskTimeSpanDtoMapper
{
    public static TaskTimeSpanDto BuildTaskTimeSpanDto(TaskTimeSpan taskTimeSpan)
    {
        if (taskTimeSpan == null)
        {
            throw new ArgumentNullException(nameof(taskTimeSpan));
        }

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

        // The empty span is tested after the three valued cases, and it is written with Value 0
        // rather than null.
        if (taskTimeSpan.IsNone)
        {
            return new TaskTimeSpanDto { Measurement = TaskRunTimeLimitMeasurementDto.None, Value = 0 };
        }

        throw new NotSupportedException();
    }

    public static TaskTimeSpan BuildTaskTimeSpan(TaskTimeSpanDto dto)
    {
        // Only the valued cases call this local reader, so a DTO with Measurement None and a null
        // Value still converts. For Seconds, Minutes or Hours, a null Value throws
        // ArgumentException naming dto.
        double getValue()
        {
            if (dto.Value == null)
            {
                throw new ArgumentException("TaskTimeSpanDto value is null", nameof(dto));
            }

            return dto.Value.Value;
        }

        // A missing DTO means no span rather than an error: null yields TaskTimeSpan.None.
        if (dto == null)
        {
            return TaskTimeSpan.None;
        }

        switch (dto.Measurement)
        {
            case TaskRunTimeLimitMeasurementDto.Seconds:
                return TaskTimeSpan.NewSeconds(getValue());
            case TaskRunTimeLimitMeasurementDto.Minutes:
                return TaskTimeSpan.NewMinutes(getValue());
            case TaskRunTimeLimitMeasurementDto.Hours:
                return TaskTimeSpan.NewHours(getValue());
            case TaskRunTimeLimitMeasurementDto.None:
                return TaskTimeSpan.None;
        }

        // Reached only for a measurement value outside the four handled cases.
        throw new NotSupportedException();
    }
}
