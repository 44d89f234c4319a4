/*
 * Converts between scheduler schedule objects and their DTO form in both directions. Build tests
 * each known schedule subtype in turn and copies its fields into the matching DTO, naming weekdays
 * by their DayOfWeek enum names. ExtractSchedule switches on the request's schedule type string
 * and constructs the matching scheduler object, parsing weekday names back with the same enum, so
 * a daily schedule's day names round-trip unchanged. Unknown types throw in both directions,
 * except a missing schedule or type on input, which becomes NoSchedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.Dto.V1.Jobs;
using Morph.Scheduler;

namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    public class JobScheduleDtoBuilder
    {
        public JobScheduleBaseDto Build(ScheduleBase scheduleBase)
        {
            if (scheduleBase is DailySchedule)
            {
                var result = new DailyScheduleDto();
                var ds = (DailySchedule)scheduleBase;
                result.Hour = ds.Hour;
                result.Minute = ds.Minute;
                // Days is indexed by DayOfWeek value with Sunday as 0; for example, Days[1] and
                // Days[5] set to true give "Monday" and "Friday".
                foreach (int i in Enumerable.Range(0, ds.Days.Length).Where(i => ds.Days[i]))
                {
					result.DaysOfWeek.Add(((DayOfWeek)i).ToString());
                }
                return result;
            }
			if (scheduleBase is HourlySchedule)
			{
				var result = new HourlyScheduleDto();
                var hs = (HourlySchedule)scheduleBase;
				result.Minute = hs.Minute;
                return result;
            }
			if (scheduleBase is OnceSchedule)
			{
                var os = (OnceSchedule)scheduleBase;
                var result = new OnceScheduleDto(os.DateTime);
                return result;
            }
			if (scheduleBase is ContinuousSchedule)
			{
				var result = new ContinuousScheduleDto();
                var cs = (ContinuousSchedule)scheduleBase;
				result.Interval = cs.Interval;
                result.HourEnd = cs.HourEnd;
                result.HourStart = cs.HourStart;
                result.MinuteEnd = cs.MinuteEnd;
                result.MinuteStart = cs.MinuteStart;
                return result;
            }
            if (scheduleBase is MonthlySchedule)
			{
                var result = new MonthlyScheduleDto();
                var monthlySchedule = (MonthlySchedule)scheduleBase;
                result.Hour = monthlySchedule.Hour;
                result.Minute = monthlySchedule.Minute;
                // The pattern match picks the date-table case; any case other than these two
                // throws NotSupportedException.
                switch (monthlySchedule.DatesTable)
                {
                    case MonthlyScheduleDatetable.ByDaysOfMonth byDaysOfMonth:
                        result.ScheduleBy = "DaysOfMonth";
                        result.DaysOfMonth = byDaysOfMonth.days;
                        break;
                    case MonthlyScheduleDatetable.ByDaysOfWeek byDaysOfWeek:
						result.ScheduleBy = "DaysOfWeek";
                        result.Weeks = byDaysOfWeek.weeks;
                        // Weekdays become enum names such as "Tuesday", matching what
                        // ExtractSchedule parses.
                        result.DaysOfWeek = byDaysOfWeek.daysOfWeek.Select(x => x.ToString()).ToList();
                        break;
                    default:
                        throw new NotSupportedException();
                }
                return result;
            }
            if (scheduleBase is NoSchedule)
            {
                return new NoScheduleDto();
            }
            // Any other subtype, and also a null argument (which fails every type test), throws
            // NotImplementedException.
            throw new NotImplementedException();
        }

        public ScheduleBase ExtractSchedule(JobUpdateRequestDto jobDto)
        {
            ScheduleBase schedule = null;
            var scheduleStore = jobDto.Schedule;
            // With Schedule null, the switch value is null, which falls through to default and
            // yields NoSchedule.
            switch (jobDto.Schedule?.ScheduleType )
            {
                case "NoSchedule":
                    schedule = new NoSchedule();
                    break;
				case "DailySchedule":
                    {
                        // Names map to DayOfWeek indexes, so ["Monday","Friday"] sets days[1] and
                        // days[5]; All visits every item because each assignment evaluates to
                        // true, and Enum.Parse throws on an unknown name.
                        bool[] days = new bool[7];
                        scheduleStore.DaysOfWeek.Select(day => (int)Enum.Parse(typeof(DayOfWeek), day)).All(x => days[x] = true);
                        // Hour and Minute are nullable, so .Value throws InvalidOperationException
                        // when either is absent.
                        schedule = new DailySchedule(scheduleStore.Hour.Value, scheduleStore.Minute.Value, days);
                        break;
                    }
                case "MonthlySchedule":
                    switch (scheduleStore.ScheduleBy)
                    {
                        case "DaysOfMonth":
                            schedule = new MonthlySchedule(MonthlyScheduleDatetable.NewByDaysOfMonth(scheduleStore.DaysOfMonth), new TimeComponent(scheduleStore.Hour.Value, scheduleStore.Minute.Value));
                            break;
                        case "DaysOfWeek":
                            // Cast unboxes the parsed enum values, and the HashSet drops repeated
                            // day names.
                            var daysOfWeek = scheduleStore.DaysOfWeek.Select(day => Enum.Parse(typeof(DayOfWeek), day)).Cast<DayOfWeek>();
                            schedule = new MonthlySchedule(MonthlyScheduleDatetable.NewByDaysOfWeek(scheduleStore.Weeks, new HashSet<DayOfWeek>(daysOfWeek)), new TimeComponent(scheduleStore.Hour.Value, scheduleStore.Minute.Value));
                            break;
						default:
							throw new NotSupportedException();
					}
                    break;
                case "HourlySchedule":
                    // Only the minute is required here; a null minute throws.
                    schedule = new HourlySchedule(scheduleStore.Minute.Value);
					break;
                case "OnceSchedule":
					var dateTime = scheduleStore.Date.Value;
					schedule = new OnceSchedule(dateTime);
					break;
				case "ContinuousSchedule":
					// Every continuous field is required, and any null one throws before
					// construction.
					int interval = scheduleStore.Interval.Value;
                    int hourStart = scheduleStore.HourStart.Value;
					int minuteStart = scheduleStore.MinuteStart.Value;
					int hourEnd = scheduleStore.HourEnd.Value;
					int minuteEnd = scheduleStore.MinuteEnd.Value;
					// The constructor takes start, then end, then the interval last, unlike the
					// order the fields are read in.
					schedule = new ContinuousSchedule(hourStart, minuteStart, hourEnd, minuteEnd, interval);
					break;
                default:
                    if(jobDto.Schedule?.ScheduleType == null)
                    {
                        schedule = new NoSchedule();
                    } else
                    {
                        // A non-null type name that matches no case is rejected, with the name in
                        // the message.
                        throw new NotImplementedException("Schedule type " + scheduleStore.ScheduleType + " not implemented");
                    }
                        
                    break;
            }
            return schedule;
        }
    }
}
