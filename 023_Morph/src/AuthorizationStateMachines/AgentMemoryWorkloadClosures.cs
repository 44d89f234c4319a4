/*
 * Function objects that compare a worker's memory use with memory limit rules and build the
 * resulting actions. The activation predicate accepts a rule when the byte count is strictly above
 * its activation threshold. The mapper records the rule in the watcher's _activatedRules, keyed by
 * RuleId, and yields a trigger action only when that id was not already recorded. The deactivation
 * predicate selects recorded rules whose memory has dropped strictly below their deactivation
 * threshold, and the collector appends actions to a caller-supplied list. The mapper and the
 * deactivation predicate read watcher state through the public @this field, which must be assigned
 * before Invoke.
 */
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace AuthorizationStateMachines
{
    internal static class AgentMemoryWorkloadClosures
    {
        internal sealed class WorkerMemoryActivationPredicate : FSharpFunc<WorkerMemoryLimitRule, bool>
        {
            public ulong memoryBytes;

            internal WorkerMemoryActivationPredicate(ulong memoryBytes)
            {
                this.memoryBytes = memoryBytes;
            }

            public override bool Invoke(WorkerMemoryLimitRule rule)
            {
                // The comparison is strict: with a threshold of 1000, 1000 bytes does not activate
                // the rule but 1001 does.
                return memoryBytes > rule.ActivationThresholdBytes;
            }
        }

        internal sealed class ActivateRuleMapper : FSharpFunc<WorkerMemoryLimitRule, FSharpOption<EvaluatedAction>>
        {
            public AgentMemoryWorkloadWatcher @this;

            public override FSharpOption<EvaluatedAction> Invoke(WorkerMemoryLimitRule rule)
            {
                if (@this._activatedRules.ContainsKey(rule.RuleId))
                {
                    // null is F#'s None, so a rule that is already active produces no action and
                    // is not triggered a second time.
                    return null;
                }
                // The rule is recorded before the trigger is built, so a later call with the same
                // RuleId returns None.
                @this._activatedRules[rule.RuleId] = rule;
                return FSharpOption<EvaluatedAction>.Some(EvaluatedAction.NewTrigger(@this.triggeredRule(@this._context, rule)));
            }
        }

        internal sealed class EvaluatedActionCollector : FSharpFunc<EvaluatedAction, Unit>
        {
            public List<EvaluatedAction> result;

            internal EvaluatedActionCollector(List<EvaluatedAction> result)
            {
                this.result = result;
            }

            public override Unit Invoke(EvaluatedAction item)
            {
                result.Add(item);
                // null is the F# unit value.
                return null;
            }
        }

        internal sealed class WorkerMemoryDeactivationPredicate : FSharpFunc<WorkerMemoryLimitRule, bool>
        {
            public AgentMemoryWorkloadWatcher @this;
            public ulong memoryBytes;

            public override bool Invoke(WorkerMemoryLimitRule rule)
            {
                // Only rules present in _activatedRules can deactivate, so a rule below its
                // threshold that was never activated gives false.
                if (memoryBytes < rule.DeActivationThresholdBytes)
                {
                    return @this._activatedRules.ContainsKey(rule.RuleId);
                }
                return false;
            }
        }
    }
}
