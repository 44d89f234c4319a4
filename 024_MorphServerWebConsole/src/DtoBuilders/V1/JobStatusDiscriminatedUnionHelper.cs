/*
 * Turns a scheduler JobStatus into a lowercase text label by testing its Is flags in a fixed
 * order, where the first true flag decides the label.
 */
namespace Morph.Server.WebConsole.DtoBuilders.V1
{
    using System;
    using Morph.Scheduler;

    public static class JobStatusDiscriminatedUnionHelper
    {
        public static string ToString(JobStatus jobStatus)
        {
            if (jobStatus.IsDisabled) return "disabled";
            if (jobStatus.IsFailed) return "failed";
            if (jobStatus.IsIdle) return "idle";
            if (jobStatus.IsRunning) return "running";
            if (jobStatus.IsScheduled) return "scheduled";
            // A status that matches none of the five checked flags throws instead of getting a
            // label.
            throw new NotImplementedException($"This {nameof(JobStatus)} is not supported");
        }
    }
}
