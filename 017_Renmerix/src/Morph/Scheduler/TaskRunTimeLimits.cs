using System;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// A length of time in a task's settings (an F# union): None, or a count of seconds, minutes or hours. It is
    /// written as a "timespan" element with the measurement as attribute and the count as text.
    /// </summary>
    [Serializable]
    public abstract class TaskTimeSpan
    {
        public static class Tags
        {
            public const int None = 0;
            public const int Seconds = 1;
            public const int Minutes = 2;
            public const int Hours = 3;
        }

        private TaskTimeSpan()
        {
        }

        public abstract int Tag { get; }

        public static TaskTimeSpan None { get; } = new _None();

        public static TaskTimeSpan NewSeconds(double value) => new Seconds(value);

        public static TaskTimeSpan NewMinutes(double value) => new Minutes(value);

        public static TaskTimeSpan NewHours(double value) => new Hours(value);

        public bool IsNone => Tag == Tags.None;

        public bool IsSeconds => Tag == Tags.Seconds;

        public bool IsMinutes => Tag == Tags.Minutes;

        public bool IsHours => Tag == Tags.Hours;

        public TimeSpan ToTimespan() => this switch
        {
            Seconds s => TimeSpan.FromSeconds(s.value),
            Minutes m => TimeSpan.FromMinutes(m.value),
            Hours h => TimeSpan.FromHours(h.value),
            _ => TimeSpan.Zero,
        };

        /// <summary>
        /// Whether the span stays within the longest time a run session accepts (24 days, the engine's
        /// RunSessionFactory.MaxTimeLimit), so that ToTimespan gives a limit the run can keep; the
        /// task validators ask it before they convert ("can't exceed 24 days").
        /// </summary>
        public bool IsConvertableIntoTimespan() => this switch
        {
            Seconds s => s.value <= MaxSpan.TotalSeconds,
            Minutes m => m.value <= MaxSpan.TotalMinutes,
            Hours h => h.value <= MaxSpan.TotalHours,
            _ => true,
        };

        private static readonly TimeSpan MaxSpan = TimeSpan.FromDays(24);

        public static TaskTimeSpan NewFromXml(XElement element)
        {
            if (element == null) throw new FormatException("The timespan element is missing.");
            var measurement = (string)element.Attribute(XName.Get("Measurement"));
            var value = measurement == nameof(None) ? 0 : XmlConvert.ToDouble(element.Value.Trim());
            return measurement switch
            {
                nameof(None) => None,
                nameof(Seconds) => NewSeconds(value),
                nameof(Minutes) => NewMinutes(value),
                nameof(Hours) => NewHours(value),
                _ => throw new FormatException($"Unknown timespan measurement {measurement}."),
            };
        }

        public XElement XmlSerialize() => this switch
        {
            Seconds s => Element(nameof(Seconds), s.value),
            Minutes m => Element(nameof(Minutes), m.value),
            Hours h => Element(nameof(Hours), h.value),
            _ => new XElement(XName.Get("timespan"), new XAttribute(XName.Get("Measurement"), nameof(None))),
        };

        private static XElement Element(string measurement, double value) =>
            new XElement(XName.Get("timespan"), new XAttribute(XName.Get("Measurement"), measurement), XmlConvert.ToString(value));

        public override bool Equals(object obj) => obj is TaskTimeSpan other && other.Tag == Tag && other.ToTimespan() == ToTimespan();

        public override int GetHashCode() => HashCode.Combine(Tag, ToTimespan());

        [Serializable]
        public sealed class _None : TaskTimeSpan
        {
            public override int Tag => Tags.None;
        }

        [Serializable]
        public sealed class Seconds : TaskTimeSpan
        {
            internal Seconds(double value) { this.value = value; }
            public double value { get; }
            public override int Tag => Tags.Seconds;
        }

        [Serializable]
        public sealed class Minutes : TaskTimeSpan
        {
            internal Minutes(double value) { this.value = value; }
            public double value { get; }
            public override int Tag => Tags.Minutes;
        }

        [Serializable]
        public sealed class Hours : TaskTimeSpan
        {
            internal Hours(double value) { this.value = value; }
            public double value { get; }
            public override int Tag => Tags.Hours;
        }
    }

    /// <summary>
    /// A task may run as long as it takes.
    /// </summary>
    [Serializable]
    public sealed class TaskRunTimeNoLimit : TaskRunTimeLimitBase
    {
        public override XElement XmlSerialize() => new XElement(XName.Get("NoLimit"));
    }

    /// <summary>
    /// A task that runs longer than the time is cancelled.
    /// </summary>
    [Serializable]
    public sealed class TaskRunTimeCancelAfter : TaskRunTimeLimitBase
    {
        public TaskRunTimeCancelAfter(TaskTimeSpan taskTimeSpan)
        {
            TaskTimeSpan = taskTimeSpan;
        }

        public TaskTimeSpan TaskTimeSpan { get; }

        public override XElement XmlSerialize() => new XElement(XName.Get("CancelAfter"), TaskTimeSpan.XmlSerialize());
    }

    /// <summary>
    /// A task that runs longer than the time is reported as failed.
    /// </summary>
    [Serializable]
    public sealed class TaskRunTimeFailAfter : TaskRunTimeLimitBase
    {
        public TaskRunTimeFailAfter(TaskTimeSpan taskTimeSpan)
        {
            TaskTimeSpan = taskTimeSpan;
        }

        public TaskTimeSpan TaskTimeSpan { get; }

        public override XElement XmlSerialize() => new XElement(XName.Get("FailAfter"), TaskTimeSpan.XmlSerialize());
    }
}
