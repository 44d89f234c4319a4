using System;
using System.Xml.Linq;

namespace Morph.Scheduler
{
    /// <summary>
    /// A failed task is not started again.
    /// </summary>
    [Serializable]
    public sealed class NoRetry : TaskRetryOnFailureBase
    {
        public override XElement XmlSerialize() => new XElement(XName.Get("NoRetry"));
    }

    /// <summary>
    /// A failed task is started again up to RetryTimes times, each time after the same delay.
    /// </summary>
    [Serializable]
    public sealed class NTimesEqualIntervalRetry : TaskRetryOnFailureBase
    {
        public NTimesEqualIntervalRetry(int retryTimes, TaskTimeSpan retryDelayTime)
        {
            RetryTimes = retryTimes;
            RetryDelayTime = retryDelayTime;
        }

        public int RetryTimes { get; }

        public TaskTimeSpan RetryDelayTime { get; }

        public override XElement XmlSerialize() =>
            new XElement(XName.Get("NTimesEqualIntervalRetry"), new XAttribute(XName.Get("RetryTimes"), RetryTimes), RetryDelayTime.XmlSerialize());
    }
}
