using System;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A worker memory rule that started or stopped applying, with the worker it applies to (F# record
    /// shape, as the workload management hub reads it).
    /// </summary>
    [Serializable]
    public sealed class AgentWorkloadTriggeredRule
    {
        public AgentWorkloadTriggeredRule(WorkerMemoryLimitRule memoryLimitRule, AgentMemoryRuleContext memoryRuleContext)
        {
            this.MemoryLimitRule = memoryLimitRule;
            this.MemoryRuleContext = memoryRuleContext;
        }

        public WorkerMemoryLimitRule MemoryLimitRule { get; }
        public AgentMemoryRuleContext MemoryRuleContext { get; }
    }

    /// <summary>
    /// What the memory workload watcher decided for a rule: Trigger (it now applies) | Release (it no
    /// longer applies). F# union shape; the case field keeps its F# name, item.
    /// </summary>
    [Serializable]
    public abstract class EvaluatedAction
    {
        public static class Tags
        {
            public const int Trigger = 0;
            public const int Release = 1;
        }

        private EvaluatedAction(AgentWorkloadTriggeredRule item)
        {
            this.item = item;
        }

        public abstract int Tag { get; }

        public AgentWorkloadTriggeredRule item { get; }

        public static EvaluatedAction NewTrigger(AgentWorkloadTriggeredRule item) => new Trigger(item);
        public static EvaluatedAction NewRelease(AgentWorkloadTriggeredRule item) => new Release(item);

        public bool IsTrigger => this.Tag == Tags.Trigger;
        public bool IsRelease => this.Tag == Tags.Release;

        [Serializable]
        public sealed class Trigger : EvaluatedAction
        {
            internal Trigger(AgentWorkloadTriggeredRule item) : base(item) { }
            public override int Tag => Tags.Trigger;
        }

        [Serializable]
        public sealed class Release : EvaluatedAction
        {
            internal Release(AgentWorkloadTriggeredRule item) : base(item) { }
            public override int Tag => Tags.Release;
        }
    }
}
