/*
 * Converts between scheduler model schedules and V1 schedule DTOs. ToDto builds the read-side DTO
 * subtype plus the model's text description, and ToUpdateDto flattens any schedule into a single
 * ScheduleUpdateDto tagged with the model type name. ToModel parses that flat DTO back into a
 * model. ScheduleType strings come from nameof on the model classes, so renaming a schedule class
 * changes the values ToModel accepts. Days of week travel as DayOfWeek names, with array index 0
 * meaning Sunday.
 */
using Morph.Server.Dto.V1.Tasks.Schedules;
using Morph.Scheduler;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    /// <summary>
    /// Schedule represents the data for when the task must be executed.
    /// </summary>
    public static class ScheduleDtoBuilder
    {
        /// <summary>
        /// Every case that does not throw replaces the initial NoScheduleDto, so the starting value
        /// only matters if a new case forgets to assign one.
        /// </summary>
        public static ScheduleBaseDto ToDto(ScheduleBase scheduleBase) 
        {
            ScheduleBaseDto scheduleDto = new NoScheduleDto();

            switch (scheduleBase) 
            {
                case DailySchedule s:
                    var dailyScheduleDto = new DailyScheduleDto();
                    dailyScheduleDto.Hour = s.Hour;
                    dailyScheduleDto.Minute = s.Minute;
                    // Days holds one flag per weekday index cast to DayOfWeek, where 0 is Sunday;
                    // for example true at indexes 1 and 5 gives ["Monday", "Friday"].
                    foreach(var i in Enumerable.Range(0, s.Days.Length)) 
                    {
                        if (s.Days[i]) 
                        {
                            dailyScheduleDto.DaysOfWeek.Add(((DayOfWeek)i).ToString());
                        }
                    }
                    scheduleDto = dailyScheduleDto;
                    break;
                    
                case HourlySchedule s:
                    scheduleDto = new HourlyScheduleDto()
                    {
                        Minute = s.Minute
                    };
                    break;

                case OnceSchedule s:
                    scheduleDto = new OnceScheduleDto(s.DateTime);
                    break;

                case ContinuousSchedule s:
                    scheduleDto = new ContinuousScheduleDto()
                    {
                        Interval = s.Interval,
                        HourEnd = s.HourEnd,
                        HourStart = s.HourStart,
                        MinuteEnd = s.MinuteEnd,
                        MinuteStart = s.MinuteStart
                    };
                    break;

                case MonthlySchedule s:
                    var monthlyScheduleDto = new MonthlyScheduleDto();
                    monthlyScheduleDto.Hour = s.Hour;
                    monthlyScheduleDto.Minute = s.Minute;
                    // A monthly schedule is either a set of days of the month or weekdays on given
                    // week numbers; any other table variant throws.
                    switch (s.DatesTable)
                    {
                        case MonthlyScheduleDatetable.ByDaysOfMonth a:
                            monthlyScheduleDto.ScheduleBy = "DaysOfMonth";
                            monthlyScheduleDto.DaysOfMonth = a.days;
                            break;
                        case MonthlyScheduleDatetable.ByDaysOfWeek b:
                            monthlyScheduleDto.ScheduleBy = "DaysOfWeek";
                            monthlyScheduleDto.Weeks = b.weeks;
                            monthlyScheduleDto.DaysOfWeek =
                                b.daysOfWeek
                                    .Select(x => x.ToString())
                                    .ToList();
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                    scheduleDto = monthlyScheduleDto;
                    break;

                    case NoSchedule _:
                    scheduleDto = new NoScheduleDto();
                    break;

                default: throw new NotSupportedException();
            }
            // Set after the switch so that every variant, NoSchedule included, carries the model's
            // own text description.
            scheduleDto.ScheduleAsText = scheduleBase.Description;
            return scheduleDto;
        }

        /// <summary>
        /// Writes every schedule kind into one flat DTO keyed by ScheduleType; fields that do not
        /// belong to the chosen kind are left at their defaults. The DailySchedule case adds to
        /// result.DaysOfWeek, so it relies on the new DTO already holding a list there.
        /// </summary>
        public static ScheduleUpdateDto ToUpdateDto(ScheduleBase scheduleBase)
        {
            var result = new ScheduleUpdateDto();

            switch (scheduleBase)
            {
                case DailySchedule s:
                    {
                        result.ScheduleType = nameof(DailySchedule);
                        result.Hour = s.Hour;
                        result.Minute = s.Minute;
                        foreach (var i in Enumerable.Range(0, s.Days.Length))
                        {
                            if (s.Days[i])
                                result.DaysOfWeek.Add(((DayOfWeek)i).ToString());
                        }

                        break;
                    }

                case HourlySchedule s:
                    {
                        result.ScheduleType = nameof(HourlySchedule);
                        result.Minute = s.Minute;
                        break;
                    }

                case OnceSchedule s:
                    {
                        result.ScheduleType = nameof(OnceSchedule);
                        result.Date = s.DateTime;
                        break;
                    }

                case ContinuousSchedule s:
                    {
                        result.ScheduleType = nameof(ContinuousSchedule);
                        result.Interval = s.Interval;
                        result.HourEnd = s.HourEnd;
                        result.HourStart = s.HourStart;
                        result.MinuteEnd = s.MinuteEnd;
                        result.MinuteStart = s.MinuteStart;
                        break;
                    }

                case MonthlySchedule s:
                    {
                        result.ScheduleType = nameof(MonthlySchedule);
                        result.Hour = s.Hour;
                        result.Minute = s.Minute;

                        switch (s.DatesTable)
                        {
                            case MonthlyScheduleDatetable.ByDaysOfMonth a:
                                result.ScheduleBy = "DaysOfMonth";
                                result.DaysOfMonth = a.days;
                                break;
                            case MonthlyScheduleDatetable.ByDaysOfWeek b:
                                result.ScheduleBy = "DaysOfWeek";
                                result.Weeks = b.weeks;
                                result.DaysOfWeek = b.daysOfWeek
                                    .Select(x => x.ToString())
                                    .ToList();
                                break;
                            default:
                                throw new NotSupportedException();
                        }

                        break;
                    }

                case NoSchedule _:
                    {
                        result.ScheduleType = nameof(NoSchedule);
                        break;
                    }

                default:
                    throw new NotSupportedException();
            }

            return result;
        }
        
        /// <summary>
        /// A null ScheduleType is treated the same as NoSchedule. The nullable hour, minute, date
        /// and interval fields are read with .Value, so a field missing for the chosen type throws
        /// InvalidOperationException rather than falling back to a default.
        /// </summary>
        public static ScheduleBase ToModel(ScheduleUpdateDto scheduleDto)
        {
            if (scheduleDto == null)
                throw new ArgumentNullException(nameof(scheduleDto));
            
            ScheduleBase scheduleBase = null;

            switch (scheduleDto.ScheduleType)
            {
                case null:
                case nameof(NoSchedule):
                    scheduleBase = new NoSchedule();
                    break;

                case nameof(DailySchedule):
                    // Seven flags indexed by DayOfWeek. For example ["Monday", "Friday"] parses to
                    // 1 and 5 and sets days[1] and days[5]. All is used to drive the enumeration
                    // because each assignment yields true, so every name is visited. An unknown
                    // name makes Enum.Parse throw.
                    bool[] days = new bool[7];
                    scheduleDto.DaysOfWeek
                        .Select(day => (int)Enum.Parse(typeof(DayOfWeek), day))
                        .All(x => days[x] = true);

                    scheduleBase = new DailySchedule(
                        scheduleDto.Hour.Value,
                        scheduleDto.Minute.Value,
                        days);
                    break;

                case nameof(MonthlySchedule):
                    // Monthly dates come in two variants
                    // 1. Days of month
                    //    In this case we store days into the 'DaysOfMonth' field
                    // 2. Day of week (Friday, Monday) on given weeks (1st Monday? 3rd Tuesday?)
                    //    In this case we store days of week in 'DaysOfWeek'
                    //    field and week numbers in the 'Weeks' field
                    switch (scheduleDto.ScheduleBy)
                    {
                        // ScheduleBy picks the monthly variant by the same literal strings that
                        // ToDto and ToUpdateDto write; any other value throws
                        // NotSupportedException.
                        case "DaysOfMonth":
                        {
                            scheduleBase = new MonthlySchedule(
                                MonthlyScheduleDatetable.NewByDaysOfMonth(scheduleDto.DaysOfMonth), 
                                new TimeComponent(scheduleDto.Hour.Value, scheduleDto.Minute.Value));
                            break;
                        }
                        case "DaysOfWeek":
                        {
                            // The parse is lazy and runs when the HashSet below is built, so an
                            // unknown name throws there, and a repeated name such as two "Monday"
                            // entries collapses to a single entry.
                            var daysOfWeekParsed = scheduleDto.DaysOfWeek
                                    .Select(day => Enum.Parse(typeof(DayOfWeek), day))
                                    .Cast<DayOfWeek>();

                            scheduleBase = new MonthlySchedule(
                                MonthlyScheduleDatetable.NewByDaysOfWeek(
                                    scheduleDto.Weeks,
                                    /* daysOfWeek requires HashSet<DayOfWeek> */
                                    new HashSet<DayOfWeek>(daysOfWeekParsed)), 
                                new TimeComponent(scheduleDto.Hour.Value, scheduleDto.Minute.Value));
                            break;
                        }
                        default:
                            throw new NotSupportedException();
                    }
                    break;

                case nameof(HourlySchedule):
                    scheduleBase = new HourlySchedule(
                        scheduleDto.Minute.Value);
                    break;

                case nameof(OnceSchedule):
                    scheduleBase = new OnceSchedule(
                        scheduleDto.Date.Value);
                    break;

                case nameof(ContinuousSchedule):
                    // The start, end and interval values are passed straight to the
                    // ContinuousSchedule constructor, so any range check happens there, not here.
                    scheduleBase = new ContinuousSchedule(
                        scheduleDto.HourStart.Value,
                        scheduleDto.MinuteStart.Value,
                        scheduleDto.HourEnd.Value,
                        scheduleDto.MinuteEnd.Value,
                        scheduleDto.Interval.Value);
                    break;

                default:
                    // An unrecognised type name throws NotImplementedException, unlike the
                    // NotSupportedException thrown for an unknown ScheduleBy value.
                    throw new NotImplementedException($"Schedule type {scheduleDto.ScheduleType} not implemented");
            }

            return scheduleBase;
        }
    }
}
