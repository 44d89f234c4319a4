using System;
using System.Linq;
using Helpers;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A task of a server space: the scheduler's job (project, parameters, schedule, enabled state) with the
    /// server's run settings (run time limit, retries, diagnostic log, simultaneous runs), its group, its owner
    /// and the configurations of its triggers.
    /// </summary>
    [Serializable]
    public partial class ServerJob : Job, IJob
    {
        public ServerJob()
            : base(null, null)
        {
        }

        public TaskRunTimeLimitBase TaskRunTimeLimit { get; set; } = new TaskRunTimeNoLimit();

        public TaskRetryOnFailureBase RetryOnFailure { get; set; } = new NoRetry();

        public DiagnosticLog DiagnosticLog { get; set; } = DiagnosticLog.Disabled;

        public SimultaneousRuns SimultaneousRuns { get; set; } = SimultaneousRuns.Unlimited;

        /// <summary>
        /// None for a task that is in no group.
        /// </summary>
        public FSharpOption<JobGroupName> Group { get; set; } = FSharpOption<JobGroupName>.None;

        public FSharpOption<OwnerRef> Owner { get; set; } = FSharpOption<OwnerRef>.None;

        internal TriggerSourceConfiguration[] triggers = Array.Empty<TriggerSourceConfiguration>();

        /// <summary>
        /// The configurations of the task's triggers, each with the id the trigger coordinator knows it by.
        /// </summary>
        public TriggerSourceConfiguration[] GetAllTriggers() => triggers.ToArray();

        public CompositeTriggerSourceId[] TriggersIds => triggers.Select(t => t.Id).ToArray();

        /// <summary>
        /// The configuration of the task's trigger of that id; None when the task has no such trigger.
        /// </summary>
        public FSharpOption<TriggerSourceConfiguration> TryGetTrigger(CompositeTriggerSourceId id)
        {
            var found = triggers.FirstOrDefault(t => t.Id.Equals(id));
            return found == null ? FSharpOption<TriggerSourceConfiguration>.None : FSharpOption<TriggerSourceConfiguration>.Some(found);
        }

        /// <summary>
        /// Takes the trigger of that id off the task and gives its configuration; None (and no change) when the
        /// task has no such trigger.
        /// </summary>
        public FSharpOption<TriggerSourceConfiguration> RemoveTrigger(CompositeTriggerSourceId id)
        {
            var found = TryGetTrigger(id);
            if (found != null)
            {
                triggers = triggers.Where(t => !t.Id.Equals(id)).ToArray();
            }
            return found;
        }

        /// <summary>
        /// The next start the schedule gives, or empty when there is none.
        /// </summary>
        public string NextRunText => ScheduledTime is ScheduledTime.Time t && !IsDisabled ? $"Next run {Formatter.date(t.item)}" : "";

        /// <summary>
        /// Whether one more workflow may start now: the task is enabled and, with a NoMoreThan limit, fewer
        /// workflows than the limit are running.
        /// </summary>
        public bool IsRunnable(int activeComputationsCount) =>
            !IsDisabled && !(SimultaneousRuns is NoMoreThan noMoreThan && activeComputationsCount >= noMoreThan.count);
    }
}
