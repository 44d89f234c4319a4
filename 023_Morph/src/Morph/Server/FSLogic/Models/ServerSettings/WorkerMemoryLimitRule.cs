using System;

namespace Morph.Server.FSLogic.Models.ServerSettings
{
    /// <summary>
    /// A rule of a worker's memory limit: when the worker's memory goes above the activation
    /// threshold the rule triggers, and it is released when memory falls below the deactivation
    /// threshold.
    /// </summary>
    [Serializable]
    public abstract class WorkerMemoryLimitRule
    {
        /// <summary>Identifies the rule among the rules of one worker (one rule per kind).</summary>
        public abstract string RuleId { get; }

        public abstract bool Enabled { get; }

        public abstract MemorySize Threshold { get; }

        /// <summary>A short description of the rule for messages.</summary>
        public abstract string HumanReadable { get; }

        public virtual ulong ActivationThresholdBytes => Threshold.ToBytes();

        public virtual ulong DeActivationThresholdBytes => Threshold.ToBytes();
    }

    /// <summary>
    /// The hard limit: computations running on the worker are made to fail.
    /// </summary>
    [Serializable]
    public sealed class FailRunningComputationsRule : WorkerMemoryLimitRule
    {
        public FailRunningComputationsRule(bool enabled, MemorySize threshold)
        {
            Enabled = enabled;
            Threshold = threshold ?? throw new ArgumentNullException(nameof(threshold));
        }

        public override string RuleId => "FailRunningComputations";

        public override bool Enabled { get; }

        public override MemorySize Threshold { get; }

        public override string HumanReadable => $"Hard memory limit of {Threshold} exceeded";
    }

    /// <summary>
    /// The soft limit: new computations are rejected while running ones go on.
    /// </summary>
    [Serializable]
    public sealed class RejectNewComputationsRule : WorkerMemoryLimitRule
    {
        public RejectNewComputationsRule(bool enabled, MemorySize threshold)
        {
            Enabled = enabled;
            Threshold = threshold ?? throw new ArgumentNullException(nameof(threshold));
        }

        public override string RuleId => "RejectNewComputations";

        public override bool Enabled { get; }

        public override MemorySize Threshold { get; }

        public override string HumanReadable => $"Soft memory limit of {Threshold} exceeded";
    }

    /// <summary>
    /// The memory limit settings of a worker.
    /// </summary>
    [Serializable]
    public sealed class WorkerMemoryLimitConfiguration
    {
        public WorkerMemoryLimitConfiguration(WorkerMemoryLimitRule[] rules)
        {
            Rules = rules ?? throw new ArgumentNullException(nameof(rules));
        }

        public WorkerMemoryLimitRule[] Rules { get; }
    }

    /// <summary>
    /// The troubleshooting settings of a worker: recycle it every so many hours, or never (None).
    /// </summary>
    [Serializable]
    public sealed class WorkerTroubleshootingConfiguration
    {
        public WorkerTroubleshootingConfiguration(Microsoft.FSharp.Core.FSharpOption<int> autoRecycleIntervalHours)
        {
            AutoRecycleIntervalHours = autoRecycleIntervalHours;
        }

        public Microsoft.FSharp.Core.FSharpOption<int> AutoRecycleIntervalHours { get; }
    }
}
