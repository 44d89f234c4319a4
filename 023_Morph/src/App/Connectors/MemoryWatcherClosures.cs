/*
 * Function objects used while checking worker memory limit rules against a measured memory size.
 * The two filters pick the rules to act on: rules whose activation threshold the memory exceeds,
 * and already activated rules whose deactivation threshold it has fallen below.
 * WorkerRuleActivator marks a rule as active in the watcher's _activatedRules dictionary and
 * yields a trigger action once per rule id. ActionCollector appends actions to a shared list.
 */
using System;
using System.Collections.Generic;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
namespace App.Connectors
{
    internal static partial class MemoryWatcherClosures
    {
        [Serializable]
        internal sealed partial class ActionCollector : FSharpFunc<EvaluatedAction, Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ActionCollector(List<EvaluatedAction> result)
            {
                this.result = result;
            }

            /// <summary>
            /// Returns null, which is how F# represents the unit value.
            /// </summary>
            public override Unit Invoke(EvaluatedAction item)
            {
                result.Add(item);
                return null;
            }
        }

        [Serializable]
        internal sealed class WorkerRuleActivator : FSharpFunc<ServerSettings.WorkerMemoryLimitRule, FSharpOption<EvaluatedAction>>
        {
            /// <summary>
            /// Assigned by the creator before Invoke. Its _activatedRules dictionary is read and
            /// written here and also read by DeactivationThresholdFilter.
            /// </summary>
            public AgentMemoryWorkloadWatcher @this;
            public override FSharpOption<EvaluatedAction> Invoke(ServerSettings.WorkerMemoryLimitRule x)
            {
                // A rule already recorded returns None (null), so repeated readings above the
                // threshold trigger it only once.
                if (@this._activatedRules.ContainsKey(x.RuleId))
                {
                    return null;
                }

                @this._activatedRules[x.RuleId] = x;
                return FSharpOption<EvaluatedAction>.Some(EvaluatedAction.NewTrigger(@this.triggeredRule(@this._context, x)));
            }
        }

        [Serializable]
        internal sealed class ActivationThresholdFilter : FSharpFunc<ServerSettings.WorkerMemoryLimitRule, bool>
        {
            public ulong memoryBytes;
            [System.Diagnostics.DebuggerNonUserCode]
            internal ActivationThresholdFilter(ulong memoryBytes)
            {
                this.memoryBytes = memoryBytes;
            }

            public override bool Invoke(ServerSettings.WorkerMemoryLimitRule x)
            {
                // The comparison is strict: memory exactly equal to the threshold does not
                // activate the rule.
                return memoryBytes > x.ActivationThresholdBytes;
            }
        }

        [Serializable]
        internal sealed class DeactivationThresholdFilter : FSharpFunc<ServerSettings.WorkerMemoryLimitRule, bool>
        {
            public AgentMemoryWorkloadWatcher @this;
            public ulong memoryBytes;

            public override bool Invoke(ServerSettings.WorkerMemoryLimitRule x)
            {
                if (memoryBytes < x.DeActivationThresholdBytes)
                {
                    // Only rules currently recorded as activated can pass, so a rule that was
                    // never activated is never picked for deactivation.
                    return @this._activatedRules.ContainsKey(x.RuleId);
                }

                return false;
            }
        }
    }
}
