/*
 * String codes for schedule kinds; nameof makes each value its own member name, so renaming a
 * member also changes its text value.
 */
namespace Morph.Server.Dto.Types;

public static class ScheduleType
{
    public const string NoSchedule = nameof(NoSchedule);
    public const string OnceSchedule = nameof(OnceSchedule);
    public const string HourlySchedule = nameof(HourlySchedule);
    public const string DailySchedule = nameof(DailySchedule);
    public const string ContinuousSchedule = nameof(ContinuousSchedule);
    public const string MonthlySchedule = nameof(MonthlySchedule);
}
