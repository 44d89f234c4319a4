using System;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// A length of time in a task's settings, written as an XML duration in a "timespan" element.
    /// </summary>
    [Serializable]
    public sealed class TaskTimeSpan
    {
        public TaskTimeSpan(TimeSpan value)
        {
            Value = value;
        }

        public TimeSpan Value { get; }

        public static TaskTimeSpan NewFromXml(XElement element)
        {
            if (element == null) throw new FormatException("The timespan element is missing.");
            return new TaskTimeSpan(XmlConvert.ToTimeSpan(element.Value.Trim()));
        }

        public XElement XmlSerialize() => new XElement(XName.Get("timespan"), XmlConvert.ToString(Value));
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
        public TaskRunTimeCancelAfter(TaskTimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TaskTimeSpan TimeSpan { get; }

        public override XElement XmlSerialize() => new XElement(XName.Get("CancelAfter"), TimeSpan.XmlSerialize());
    }

    /// <summary>
    /// A task that runs longer than the time is reported as failed.
    /// </summary>
    [Serializable]
    public sealed class TaskRunTimeFailAfter : TaskRunTimeLimitBase
    {
        public TaskRunTimeFailAfter(TaskTimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TaskTimeSpan TimeSpan { get; }

        public override XElement XmlSerialize() => new XElement(XName.Get("FailAfter"), TimeSpan.XmlSerialize());
    }
}
