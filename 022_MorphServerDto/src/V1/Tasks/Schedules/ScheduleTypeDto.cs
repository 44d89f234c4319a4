namespace Morph.Server.Dto.V1.Tasks.Schedules;

/// <summary>
/// The schedule kinds; each member name is the value <see cref="ScheduleBaseDto.ScheduleType"/> holds for that kind.
/// </summary>
public enum ScheduleTypeDto
{
    NoSchedule,
    OnceSchedule,
    HourlySchedule,
    DailySchedule,
    ContinuousSchedule,
    MonthlySchedule
}
