using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Scheduler
{
    public abstract partial class ScheduleBase
    {
        object ICloneable.Clone() => Clone();

        internal static int ReadInt(XElement element, string name) => XmlConvert.ToInt32(element.Element(XName.Get(name)).Value);

        internal static string Time(int hour, int minute) => $"{hour:00}:{minute:00}";
    }

    /// <summary>
    /// Reads one kind of schedule from the element its XmlSerialize writes.
    /// </summary>
    public interface IScheduleFactory<out T> where T : ScheduleBase
    {
        T FromXml(XElement element);
    }

    /// <summary>
    /// A job that runs only when started by hand or by a trigger.
    /// </summary>
    [Serializable]
    public sealed class NoSchedule : ScheduleBase
    {
        public override string Name => "No schedule";
        public override string Description => "Not scheduled";
        public override ScheduledTime NextScheduledTime(DateTime nowDateTime) => ScheduledTime.Never;
        public override XElement XmlSerialize() => new XElement(XName.Get(nameof(NoSchedule)));
        public override ScheduleBase Clone() => new NoSchedule();
    }

    public sealed class NoScheduleFactory : IScheduleFactory<NoSchedule>
    {
        public NoSchedule FromXml(XElement element) => new NoSchedule();
    }

    /// <summary>
    /// Runs once, at the given time; once that time has passed the job is not scheduled.
    /// </summary>
    [Serializable]
    public sealed class OnceSchedule : ScheduleBase
    {
        public OnceSchedule(DateTime dateTime)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; }

        public override string Name => "Once";
        public override string Description => $"Once at {Helpers.Formatter.date(DateTime)}";

        public override ScheduledTime NextScheduledTime(DateTime nowDateTime)
            => DateTime > nowDateTime ? ScheduledTime.NewTime(DateTime) : ScheduledTime.Never;

        public override XElement XmlSerialize()
            => new XElement(XName.Get(nameof(OnceSchedule)),
                new XElement(XName.Get("DateTime"), XmlConvert.ToString(DateTime, XmlDateTimeSerializationMode.RoundtripKind)));

        public override ScheduleBase Clone() => new OnceSchedule(DateTime);
    }

    public sealed class OnceScheduleFactory : IScheduleFactory<OnceSchedule>
    {
        public OnceSchedule FromXml(XElement element)
            => new OnceSchedule(XmlConvert.ToDateTime(element.Element(XName.Get("DateTime")).Value, XmlDateTimeSerializationMode.RoundtripKind));
    }

    /// <summary>
    /// Runs every hour at the given minute.
    /// </summary>
    [Serializable]
    public sealed class HourlySchedule : ScheduleBase
    {
        public HourlySchedule(int minute)
        {
            if (minute < 0 || minute > 59) throw new ArgumentOutOfRangeException(nameof(minute));
            Minute = minute;
        }

        public int Minute { get; }

        public override string Name => "Hourly";
        public override string Description => $"Every hour at {Minute} minute(s) past the hour";

        public override ScheduledTime NextScheduledTime(DateTime nowDateTime)
        {
            var hourStart = new DateTime(nowDateTime.Year, nowDateTime.Month, nowDateTime.Day, nowDateTime.Hour, 0, 0, nowDateTime.Kind);
            var next = hourStart.AddMinutes(Minute);
            return ScheduledTime.NewTime(next > nowDateTime ? next : next.AddHours(1));
        }

        public override XElement XmlSerialize()
            => new XElement(XName.Get(nameof(HourlySchedule)), new XElement(XName.Get("Minute"), Minute));

        public override ScheduleBase Clone() => new HourlySchedule(Minute);
    }

    public sealed class HourlyScheduleFactory : IScheduleFactory<HourlySchedule>
    {
        public HourlySchedule FromXml(XElement element) => new HourlySchedule(ScheduleBase.ReadInt(element, "Minute"));
    }

    /// <summary>
    /// Runs at the given time of day on the days of the week that are set. Days is indexed by
    /// DayOfWeek, so index 0 is Sunday.
    /// </summary>
    [Serializable]
    public sealed class DailySchedule : ScheduleBase
    {
        public DailySchedule(int hour, int minute, bool[] days)
        {
            if (hour < 0 || hour > 23) throw new ArgumentOutOfRangeException(nameof(hour));
            if (minute < 0 || minute > 59) throw new ArgumentOutOfRangeException(nameof(minute));
            if (days == null || days.Length != 7) throw new ArgumentException("Seven days are expected", nameof(days));
            Hour = hour;
            Minute = minute;
            Days = (bool[])days.Clone();
        }

        public int Hour { get; }
        public int Minute { get; }
        public bool[] Days { get; }

        public override string Name => "Daily";

        public override string Description
            => $"At {Time(Hour, Minute)} on "
               + string.Join(", ", Enumerable.Range(0, 7).Where(i => Days[i]).Select(i => CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedDayName((DayOfWeek)i)));

        /// <summary>
        /// The first set day, from today on, whose time is after now; never when no day is set.
        /// </summary>
        public override ScheduledTime NextScheduledTime(DateTime nowDateTime)
        {
            for (var d = 0; d <= 7; d++)
            {
                var day = nowDateTime.Date.AddDays(d);
                var at = day.AddHours(Hour).AddMinutes(Minute);
                if (Days[(int)day.DayOfWeek] && at > nowDateTime)
                    return ScheduledTime.NewTime(at);
            }
            return ScheduledTime.Never;
        }

        public override XElement XmlSerialize()
            => new XElement(XName.Get(nameof(DailySchedule)),
                new XElement(XName.Get("Hour"), Hour),
                new XElement(XName.Get("Minute"), Minute),
                new XElement(XName.Get("Days"), string.Join(",", Enumerable.Range(0, 7).Where(i => Days[i]))));

        public override ScheduleBase Clone() => new DailySchedule(Hour, Minute, Days);
    }

    public sealed class DailyScheduleFactory : IScheduleFactory<DailySchedule>
    {
        public DailySchedule FromXml(XElement element)
        {
            var days = new bool[7];
            foreach (var day in element.Element(XName.Get("Days")).Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                days[XmlConvert.ToInt32(day.Trim())] = true;
            return new DailySchedule(ScheduleBase.ReadInt(element, "Hour"), ScheduleBase.ReadInt(element, "Minute"), days);
        }
    }

    /// <summary>
    /// Runs every Interval minutes, each day, from the start time up to the end time (both
    /// included).
    /// </summary>
    [Serializable]
    public sealed class ContinuousSchedule : ScheduleBase
    {
        public ContinuousSchedule(int hourStart, int minuteStart, int hourEnd, int minuteEnd, int interval)
        {
            if (interval <= 0) throw new ArgumentOutOfRangeException(nameof(interval));
            HourStart = hourStart;
            MinuteStart = minuteStart;
            HourEnd = hourEnd;
            MinuteEnd = minuteEnd;
            Interval = interval;
        }

        public int HourStart { get; }
        public int MinuteStart { get; }
        public int HourEnd { get; }
        public int MinuteEnd { get; }

        /// <summary>
        /// Minutes between two runs.
        /// </summary>
        public int Interval { get; }

        public override string Name => "Continuous";
        public override string Description
            => $"Every {Interval} minute(s) from {Time(HourStart, MinuteStart)} to {Time(HourEnd, MinuteEnd)}";

        public override ScheduledTime NextScheduledTime(DateTime nowDateTime)
        {
            var start = new TimeSpan(HourStart, MinuteStart, 0);
            var end = new TimeSpan(HourEnd, MinuteEnd, 0);
            if (end < start) return ScheduledTime.Never;
            for (var d = 0; d <= 1; d++)
            {
                var day = nowDateTime.Date.AddDays(d);
                for (var at = day + start; at <= day + end; at = at.AddMinutes(Interval))
                    if (at > nowDateTime)
                        return ScheduledTime.NewTime(at);
            }
            return ScheduledTime.Never;
        }

        public override XElement XmlSerialize()
            => new XElement(XName.Get(nameof(ContinuousSchedule)),
                new XElement(XName.Get("HourStart"), HourStart),
                new XElement(XName.Get("MinuteStart"), MinuteStart),
                new XElement(XName.Get("HourEnd"), HourEnd),
                new XElement(XName.Get("MinuteEnd"), MinuteEnd),
                new XElement(XName.Get("Interval"), Interval));

        public override ScheduleBase Clone() => new ContinuousSchedule(HourStart, MinuteStart, HourEnd, MinuteEnd, Interval);
    }

    public sealed class ContinuousScheduleFactory : IScheduleFactory<ContinuousSchedule>
    {
        public ContinuousSchedule FromXml(XElement element)
            => new ContinuousSchedule(ScheduleBase.ReadInt(element, "HourStart"), ScheduleBase.ReadInt(element, "MinuteStart"),
                ScheduleBase.ReadInt(element, "HourEnd"), ScheduleBase.ReadInt(element, "MinuteEnd"), ScheduleBase.ReadInt(element, "Interval"));
    }

    /// <summary>
    /// A time of day.
    /// </summary>
    [Serializable]
    public sealed class TimeComponent
    {
        public TimeComponent(int hour, int minute)
        {
            if (hour < 0 || hour > 23) throw new ArgumentOutOfRangeException(nameof(hour));
            if (minute < 0 || minute > 59) throw new ArgumentOutOfRangeException(nameof(minute));
            Hour = hour;
            Minute = minute;
        }

        public int Hour { get; }
        public int Minute { get; }
    }

    /// <summary>
    /// The days of a month a monthly schedule runs on: days of the month (1-31; -1 the last day, -2 the
    /// one before ...), or days of the week in the given weeks of the month (week n is the n-th such
    /// weekday of the month, week -1 the last), as the web console's job validator allows them.
    /// </summary>
    [Serializable]
    public abstract class MonthlyScheduleDatetable
    {
        private MonthlyScheduleDatetable() { }

        public static MonthlyScheduleDatetable NewByDaysOfMonth(int[] days) => new ByDaysOfMonth(days);
        public static MonthlyScheduleDatetable NewByDaysOfWeek(int[] weeks, HashSet<DayOfWeek> daysOfWeek) => new ByDaysOfWeek(weeks, daysOfWeek);

        internal abstract bool Matches(DateTime day);
        internal abstract XElement XmlSerialize();

        [Serializable]
        public sealed class ByDaysOfMonth : MonthlyScheduleDatetable
        {
            internal readonly int[] days;
            internal ByDaysOfMonth(int[] days) { this.days = days ?? new int[0]; }
            internal override bool Matches(DateTime day) => days.Contains(day.Day) || days.Contains(day.Day - DateTime.DaysInMonth(day.Year, day.Month) - 1);
            internal override XElement XmlSerialize()
                => new XElement(XName.Get("DaysOfMonth"), string.Join(",", days));
        }

        [Serializable]
        public sealed class ByDaysOfWeek : MonthlyScheduleDatetable
        {
            internal readonly int[] weeks;
            internal readonly HashSet<DayOfWeek> daysOfWeek;
            internal ByDaysOfWeek(int[] weeks, HashSet<DayOfWeek> daysOfWeek)
            {
                this.weeks = weeks ?? new int[0];
                this.daysOfWeek = daysOfWeek ?? new HashSet<DayOfWeek>();
            }
            internal override bool Matches(DateTime day) => daysOfWeek.Contains(day.DayOfWeek)
                && (weeks.Contains((day.Day - 1) / 7 + 1) || weeks.Contains(-1) && day.Day + 7 > DateTime.DaysInMonth(day.Year, day.Month));
            internal override XElement XmlSerialize()
                => new XElement(XName.Get("DaysOfWeek"),
                    new XAttribute(XName.Get("Weeks"), string.Join(",", weeks)),
                    string.Join(",", daysOfWeek.Select(d => (int)d).OrderBy(d => d)));
        }

        internal static MonthlyScheduleDatetable FromXml(XElement element)
        {
            static int[] ints(string text) => text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => XmlConvert.ToInt32(s.Trim())).ToArray();
            var byDays = element.Element(XName.Get("DaysOfMonth"));
            if (byDays != null) return NewByDaysOfMonth(ints(byDays.Value));
            var byWeek = element.Element(XName.Get("DaysOfWeek"));
            return NewByDaysOfWeek(ints(byWeek.Attribute(XName.Get("Weeks")).Value),
                new HashSet<DayOfWeek>(ints(byWeek.Value).Select(d => (DayOfWeek)d)));
        }
    }

    /// <summary>
    /// Runs at the given time of day on the days of its dates table.
    /// </summary>
    [Serializable]
    public sealed class MonthlySchedule : ScheduleBase
    {
        public MonthlySchedule(MonthlyScheduleDatetable datesTable, TimeComponent time)
        {
            DatesTable = datesTable ?? throw new ArgumentNullException(nameof(datesTable));
            TimeOfDay = time ?? throw new ArgumentNullException(nameof(time));
        }

        public MonthlyScheduleDatetable DatesTable { get; }
        public TimeComponent TimeOfDay { get; }
        public int Hour => TimeOfDay.Hour;
        public int Minute => TimeOfDay.Minute;

        public override string Name => "Monthly";

        public override string Description
            => DatesTable switch
            {
                MonthlyScheduleDatetable.ByDaysOfMonth a => $"Monthly at {Time(Hour, Minute)} on day(s) {string.Join(", ", a.days)}",
                MonthlyScheduleDatetable.ByDaysOfWeek b => $"Monthly at {Time(Hour, Minute)} on week(s) {string.Join(", ", b.weeks)}: "
                                                          + string.Join(", ", b.daysOfWeek.OrderBy(d => d).Select(d => CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedDayName(d))),
                _ => "Monthly"
            };

        /// <summary>
        /// The first matching day, from today on within a year and a bit, whose time is after now.
        /// </summary>
        public override ScheduledTime NextScheduledTime(DateTime nowDateTime)
        {
            for (var d = 0; d <= 400; d++)
            {
                var day = nowDateTime.Date.AddDays(d);
                var at = day.AddHours(Hour).AddMinutes(Minute);
                if (at > nowDateTime && DatesTable.Matches(day))
                    return ScheduledTime.NewTime(at);
            }
            return ScheduledTime.Never;
        }

        public override XElement XmlSerialize()
            => new XElement(XName.Get(nameof(MonthlySchedule)),
                new XElement(XName.Get("Hour"), Hour),
                new XElement(XName.Get("Minute"), Minute),
                DatesTable.XmlSerialize());

        public override ScheduleBase Clone() => new MonthlySchedule(DatesTable, TimeOfDay);
    }

    public sealed class MonthlyScheduleFactory : IScheduleFactory<MonthlySchedule>
    {
        public MonthlySchedule FromXml(XElement element)
            => new MonthlySchedule(MonthlyScheduleDatetable.FromXml(element),
                new TimeComponent(ScheduleBase.ReadInt(element, "Hour"), ScheduleBase.ReadInt(element, "Minute")));
    }
}
