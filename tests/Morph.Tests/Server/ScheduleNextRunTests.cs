using System;
using System.Collections.Generic;
using Morph.Scheduler;
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Server.WebConsole.DtoBuilders.V1;
using Xunit;

namespace Morph.Tests.Server;

// A monthly schedule as the web console reads it from a task's or a trigger's schedule: the job validator lets a day
// of the month count from the month's end (-1 the last day) and week -1 name the last such weekday of the month.
public class ScheduleNextRunTests
{
    static DateTime Next(ScheduleUpdateDto dto, DateTime now) =>
        Assert.IsType<ScheduledTime.Time>(ScheduleDtoBuilder.ToModel(dto).NextScheduledTime(now)).Item;

    [Fact]
    public void A_monthly_schedule_on_the_last_day_or_the_last_friday_comes_due_at_the_end_of_the_month()
    {
        var now = new DateTime(2026, 4, 1, 8, 0, 0);
        var lastDay = new ScheduleUpdateDto { ScheduleType = "MonthlySchedule", ScheduleBy = "DaysOfMonth", DaysOfMonth = [-1], Hour = 9, Minute = 0 };
        var lastFriday = new ScheduleUpdateDto { ScheduleType = "MonthlySchedule", ScheduleBy = "DaysOfWeek", Weeks = [-1], DaysOfWeek = new List<string> { "Friday" }, Hour = 9, Minute = 0 };

        Assert.Equal(new DateTime(2026, 4, 30, 9, 0, 0), Next(lastDay, now));
        Assert.Equal(new DateTime(2026, 4, 24, 9, 0, 0), Next(lastFriday, now));
    }
}
