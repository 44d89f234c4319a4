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

    // A daily schedule skips to its next set weekday once today's time has passed; a continuous one runs every interval
    // up to its end time (included), then from the next day's start time.
    [Fact]
    public void A_daily_and_a_continuous_schedule_come_due_on_their_next_day_and_in_their_window()
    {
        var wednesday = new DateTime(2026, 4, 1, 9, 30, 0);
        var daily = new ScheduleUpdateDto { ScheduleType = "DailySchedule", DaysOfWeek = new List<string> { "Monday", "Wednesday" }, Hour = 9, Minute = 0 };
        var continuous = new ScheduleUpdateDto { ScheduleType = "ContinuousSchedule", HourStart = 9, MinuteStart = 0, HourEnd = 17, MinuteEnd = 0, Interval = 30 };

        Assert.Equal(new DateTime(2026, 4, 6, 9, 0, 0), Next(daily, wednesday));
        Assert.Equal(new DateTime(2026, 4, 1, 10, 0, 0), Next(continuous, wednesday));
        Assert.Equal(new DateTime(2026, 4, 1, 17, 0, 0), Next(continuous, new DateTime(2026, 4, 1, 16, 45, 0)));
        Assert.Equal(new DateTime(2026, 4, 2, 9, 0, 0), Next(continuous, new DateTime(2026, 4, 1, 17, 0, 0)));
    }
}
