/*
 * Small function objects that connect workload watching to the event bus. WorkloadWatcherUpdater
 * calls a watcher's Update with a linked agent's instance id and memory-limit rules, and appends
 * the resulting actions to a shared list. EvaluatedActionToEventMapper turns each such action into
 * a triggered or released event. EventEnqueuer puts an event on an IEventBusService. Their input
 * and output types line up in that order, and LinkedAgentIdSelector takes the Guid for each agent
 * from its run-as account reference.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1184
namespace App.Connectors
{
    internal static partial class WorkloadEventAdapters
    {
        [Serializable]
        internal sealed class EventEnqueuer : FSharpFunc<EventBase, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEventBusService objectArg;

            [DebuggerNonUserCode]
            internal EventEnqueuer(IEventBusService objectArg)
            {
                this.objectArg = objectArg;
            }

            /// <summary>
            /// Returns null because that is how F# represents the unit value.
            /// </summary>
            public override Unit Invoke(EventBase evnt)
            {
                objectArg.EnqueueEvent(evnt);
                return null;
            }
        }

        [Serializable]
        internal sealed class EvaluatedActionToEventMapper : FSharpFunc<EvaluatedAction, EventBase>
        {
            public AgentMemoryWorkloadWatcherEventHub @this;

            /// <summary>
            /// Each call asks the factory for a new initiator context that names the hub type as
            /// the system module.
            /// </summary>
            public override EventBase Invoke(EvaluatedAction e)
            {
                InitiatorContext a = this.@this.initiatorContextFactory.ForSystemModule<AgentMemoryWorkloadWatcherEventHub>();
                EvaluatedAction.Trigger trigger;
                EvaluatedAction.Release release;
                AgentWorkloadTriggeredRule item;
                if (e is EvaluatedAction.Trigger) {
                    trigger = (EvaluatedAction.Trigger)e;
                    item = trigger.item;
                    return (EventBase)new AgentWorkloadRuleTriggeredEvent(a, item);
                } else {
                    // Anything that is not a Trigger is cast to Release, so only these two cases
                    // are expected. Both resulting events carry the same rule item together with
                    // the context built above.
                    release = (EvaluatedAction.Release)e;
                    item = release.item;
                    return (EventBase)new AgentWorkloadRuleReleasedEvent(a, item);
                }
            }
        }

        [Serializable]
        internal sealed class LinkedAgentIdSelector : FSharpFunc<ActiveLinkedAgent, Guid>
        {
            [DebuggerNonUserCode]
            internal LinkedAgentIdSelector()
            {
            }

            public override Guid Invoke(ActiveLinkedAgent x)
            {
                return x.runAsAccountRef.Id;
            }

            /// <summary>
            /// The selector holds no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly LinkedAgentIdSelector Instance = new LinkedAgentIdSelector();
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed partial class WorkloadWatcherUpdater
        {
            public ActiveLinkedAgent LinkedAgent;

            public WorkloadWatcherUpdater(
                List<EvaluatedAction> evaluatedActions,
                ActiveLinkedAgent x
            )
            {
                this.evaluatedActions = evaluatedActions;
                this.LinkedAgent = x;
            }

            /// <summary>
            /// The Guid key is not used, and the watcher that comes in is returned itself rather
            /// than being replaced. The actions that Update reports are appended to
            /// evaluatedActions, which can collect actions from several agents when the same list
            /// is shared.
            /// </summary>
            internal AgentMemoryWorkloadWatcher Invoke(Guid _arg1, AgentMemoryWorkloadWatcher existingValue)
            {
                EvaluatedAction[] a = existingValue.Update(LinkedAgent.activeAgentInstanceId, LinkedAgent.memoryLimit.rules);
                evaluatedActions.AddRange(a);
                return existingValue;
            }
        }
    }
}
#pragma warning restore 1184
