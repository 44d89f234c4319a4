using System;

namespace Morph.Scheduler
{
    /// <summary>
    /// What made the scheduler start a job, as carried by <see cref="ScheduledStartEventArgs{TJob}"/>:
    /// its schedule came due, or a failed run is started again by its retry-on-failure policy.
    /// </summary>
    [Serializable]
    public enum ScheduledStartEventSource
    {
        Schedule = 0,
        RetryOnFailure = 1
    }
}
