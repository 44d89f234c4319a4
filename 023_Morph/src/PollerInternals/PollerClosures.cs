/*
 * F# function objects and async helpers through which a poller controller's trigger table is
 * queried, filtered and driven. The table is the controller's concurrent `triggers` dictionary,
 * which maps each CompositeTriggerSourceId to its IPollerStateMachine. Most helpers look an id up
 * in that table and act on the poller only when it is present; a missing id is silently ignored.
 * PollerStatusCallback binds one controller and one id, so that a poller can report back by
 * logging, publishing trigger events on the controller's event bus, sending host commands or
 * removing and disposing itself. None of the async helpers shown awaits anything except
 * MarkRemovalMachine and SendCommandMachine, so the rest finish on the calling thread and return
 * an already-completed ValueTask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Triggers;
using Morph.Server.FSLogic.Triggers.Poller;

namespace PollerInternals
{
    internal static class PollerClosures
    {
        /// <summary>
        /// Stateless F# function that renews a leased worker's lease, meant for F# code that maps
        /// over workers; the shared RenewInstance avoids allocating one per call.
        /// </summary>
        internal sealed class RenewLeaseFunc : FSharpFunc<ILeasedTriggerWorker, Unit>
        {
            internal static readonly RenewLeaseFunc RenewInstance = new RenewLeaseFunc();

            internal RenewLeaseFunc()
            {
            }

            public override Unit Invoke(ILeasedTriggerWorker worker)
            {
                worker.Renew();
                // F# represents its unit value as null, so returning null is the normal way to
                // return unit here.
                return null;
            }
        }

        /// <summary>
        /// Holds the controller so a timer callback delegate can be bound to Invoke, which forwards
        /// the timer state unchanged to the controller's generic timerCallback.
        /// </summary>
        internal sealed class TimerCallbackClosure
        {
            public PollerController controller;

            internal void Invoke(object state)
            {
                controller.timerCallback<object>(state);
            }
        }

        /// <summary>
        /// Moves an existing poller into its finalization state through the state machine
        /// interface; the poller is not removed here, because removal happens later when the poller
        /// calls Finalize on its status callback.
        /// </summary>
        internal static async ValueTask FinalizeHookMachine(PollerController controller, CompositeTriggerSourceId triggerHookId)
        {
            if (controller.triggers.TryGetValue(triggerHookId, out var poller))
            {
                ((ITriggerNotifierStateMachine)poller).StartFinalization();
            }
        }

        internal static async ValueTask MarkRemovalMachine(PollerController controller, CompositeTriggerSourceId id)
        {
            await controller.MarkForRemoval(id);
        }

        /// <summary>
        /// Routes an executor message to the poller named by the hook id inside the message's
        /// envelope key; a message whose poller is already gone is dropped.
        /// </summary>
        internal static async ValueTask ForwardHostedMessageMachine(PollerController controller, HostedExecutorMessageEnvelope msg)
        {
            var triggerHookId = msg.eua._triggerHookId;

            if (controller.triggers.TryGetValue(triggerHookId, out var poller))
            {
                poller.ReceiveHostedExecutorMessage(msg);
            }
        }

        /// <summary>
        /// Retry and Reset below follow the same lookup-then-cast pattern as FinalizeHookMachine,
        /// and either does nothing if the id is unknown.
        /// </summary>
        internal static async ValueTask RetryHookMachine(PollerController controller, CompositeTriggerSourceId id)
        {
            if (controller.triggers.TryGetValue(id, out var poller))
            {
                ((ITriggerNotifierStateMachine)poller).Retry();
            }
        }

        internal static async ValueTask ResetHookMachine(PollerController controller, CompositeTriggerSourceId id)
        {
            if (controller.triggers.TryGetValue(id, out var poller))
            {
                ((ITriggerNotifierStateMachine)poller).Reset();
            }
        }

        /// <summary>
        /// F# identity over an optional poller, kept as one shared instance for F# code that needs
        /// a mapping function but no change.
        /// </summary>
        internal sealed class IdentityOptionFunc : FSharpFunc<FSharpOption<IPollerStateMachine>, FSharpOption<IPollerStateMachine>>
        {
            internal static readonly IdentityOptionFunc IdentityInstance = new IdentityOptionFunc();

            internal IdentityOptionFunc()
            {
            }

            public override FSharpOption<IPollerStateMachine> Invoke(FSharpOption<IPollerStateMachine> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Captures the trigger dictionary and turns a dictionary lookup into an F# option, so F#
        /// code can test for a poller without exceptions.
        /// </summary>
        internal sealed class TryFindPollerFunc : FSharpFunc<CompositeTriggerSourceId, FSharpOption<IPollerStateMachine>>
        {
            public ConcurrentDictionary<CompositeTriggerSourceId, IPollerStateMachine> triggers;

            internal TryFindPollerFunc(ConcurrentDictionary<CompositeTriggerSourceId, IPollerStateMachine> triggers)
            {
                this.triggers = triggers;
            }

            public override FSharpOption<IPollerStateMachine> Invoke(CompositeTriggerSourceId value)
            {
                if (triggers.TryGetValue(value, out var poller))
                {
                    return FSharpOption<IPollerStateMachine>.Some(poller);
                }
                // Null is how F# represents None for options, so an unknown id produces None.
                return null;
            }
        }

        /// <summary>
        /// Projects a dictionary entry to its key, for example to turn a filtered sequence of
        /// entries into a list of trigger ids.
        /// </summary>
        internal sealed class HookKeySelectorFunc : FSharpFunc<KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine>, CompositeTriggerSourceId>
        {
            internal static readonly HookKeySelectorFunc KeySelectorInstance = new HookKeySelectorFunc();

            internal HookKeySelectorFunc()
            {
            }

            public override CompositeTriggerSourceId Invoke(KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine> pair)
            {
                return pair.Key;
            }
        }

        /// <summary>
        /// Predicate that keeps only entries whose poller belongs to the captured agent instance.
        /// For example, with agentInstanceId A, an entry whose poller reports A passes and one
        /// reporting B is dropped.
        /// </summary>
        internal sealed class AgentInstanceFilterFunc : FSharpFunc<KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine>, bool>
        {
            public Guid agentInstanceId;

            internal AgentInstanceFilterFunc(Guid agentInstanceId)
            {
                this.agentInstanceId = agentInstanceId;
            }

            public override bool Invoke(KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine> x)
            {
                return x.Value.AgentInstanceId == agentInstanceId;
            }
        }

        /// <summary>
        /// Same key projection as HookKeySelectorFunc, kept as a separate shared instance.
        /// </summary>
        internal sealed class PollerKeySelectorFunc : FSharpFunc<KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine>, CompositeTriggerSourceId>
        {
            internal static readonly PollerKeySelectorFunc PollerKeySelectorInstance = new PollerKeySelectorFunc();

            internal PollerKeySelectorFunc()
            {
            }

            public override CompositeTriggerSourceId Invoke(KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine> pair)
            {
                return pair.Key;
            }
        }

        /// <summary>
        /// Like AgentInstanceFilterFunc, but it compares against the agent instance id of the
        /// captured worker, which is read on every call rather than copied when the filter is
        /// built.
        /// </summary>
        internal sealed class PreviousWorkerFilterFunc : FSharpFunc<KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine>, bool>
        {
            public ILeasedTriggerWorker previousWorker;

            internal PreviousWorkerFilterFunc(ILeasedTriggerWorker previousWorker)
            {
                this.previousWorker = previousWorker;
            }

            public override bool Invoke(KeyValuePair<CompositeTriggerSourceId, IPollerStateMachine> x)
            {
                return x.Value.AgentInstanceId == previousWorker.AgentInstanceId;
            }
        }

        /// <summary>
        /// Logs through the poller's own callback, so the message carries the trigger id prefix,
        /// then records in the roaming state that handover from prevWorker finished for this id.
        /// </summary>
        internal static async ValueTask HandoverFinishedMachine(PollerController controller, CompositeTriggerSourceId id, IPollerStatusCallback callback, ILeasedTriggerWorker prevWorker)
        {
            callback.LogDebug("Handover finished");
            controller.roaming.MarkAsHandoverCompeted(prevWorker, id);
        }

        /// <summary>
        /// Returns the repository caching result for the controller's server space unchanged, so a
        /// failure reaches the caller as an Error value instead of an exception.
        /// </summary>
        internal static async ValueTask<FSharpResult<RepositoryCachingDetails, Exception>> RepositoryCachingMachine(PollerController controller)
        {
            var result = controller.spaceSharedConnectorsService.GetRepositoryCachingDetails(controller._serverSpace);
            return result;
        }

        internal static async ValueTask RaiseBoundTriggerMachine(PollerController controller, CompositeTriggerSourceId id, TriggerDataModel model)
        {
            // The raised event gets an initiator context created for this trigger id, while the
            // failed and model-changed events below use a system-module context for
            // PollerController.
            var context = controller.createTaskTriggerInitiator(id);
            controller.eventBusPipe.EnqueueEvent(
                new Morph.Server.FSLogic.Events.TaskBoundTriggerRaisedEvent(context, ((IServerSpaceLight)controller._serverSpace).NameNormalized, id._jobId, model));
        }

        internal static async ValueTask RaiseFailedTriggerMachine(PollerController controller, CompositeTriggerSourceId id, TriggerSourceConfiguration configuration, TriggerDataModel model, string error)
        {
            var context = controller.initiatorContextFactory.ForSystemModule<PollerController>();
            controller.eventBusPipe.EnqueueEvent(
                new Morph.Server.FSLogic.Events.TaskBoundTriggerFailedEvent(context, ((IServerSpaceLight)controller._serverSpace).NameNormalized, id._jobId, model, configuration, error));
        }

        internal static async ValueTask NotifyModelChangedMachine(PollerController controller, CompositeTriggerSourceId id, TriggerDataModel model)
        {
            var context = controller.initiatorContextFactory.ForSystemModule<PollerController>();
            controller.eventBusPipe.EnqueueEvent(
                new Morph.Server.FSLogic.Events.TaskBoundTriggerModelChangedEvent(context, ((IServerSpaceLight)controller._serverSpace).NameNormalized, id._jobId, model));
        }

        /// <summary>
        /// Sends a poller command to the executor worker named in the link, after checking that the
        /// link belongs to this callback's trigger.
        /// </summary>
        internal static async ValueTask SendCommandMachine(PollerController controller, CompositeTriggerSourceId id, ExecutorWorkerLink link, PollerHostCommand command)
        {
            var triggerHookId = link.executorInstanceKey._triggerHookId;

            // F# structural equality compares the hook id parts rather than references. Because
            // the method is async, the exception below is stored in the returned ValueTask and
            // appears when that task is awaited.
            if (!triggerHookId.Equals(id, LanguagePrimitives.GenericEqualityComparer))
            {
                throw new Exception("Invalid triggerExecutorInstanceId");
            }

            // Each command gets a new random id, so two sends of the same command are distinct
            // messages.
            var commandId = TriggerCommandId.NewTriggerCommandId(Guid.NewGuid());

            var envelope = new TriggerHostCommandEnvelope(link.worker, new TriggerHostCommandData(commandId, TriggerHostCommand.NewPollerCommand(link.executorInstanceKey, command)));

            await controller.triggerHostCommandDispatcher.SendCommandAsync(envelope).ConfigureAwait(false);
        }

        /// <summary>
        /// One instance per poller: `controller` and `id` are public fields that must be set before
        /// any callback runs, since every member reads them without checks.
        /// </summary>
        internal sealed class PollerStatusCallback : IPollerStatusCallback
        {
            public PollerController controller;
            public CompositeTriggerSourceId id;

            ValueTask IPollerStatusCallback.HandoverFinished(ILeasedTriggerWorker prevWorker, ILeasedTriggerWorker roamedTo)
            {
                return HandoverFinishedMachine(controller, id, this, prevWorker);
            }

            /// <summary>
            /// The result comes from the licensing service on each call and is not cached, so a
            /// license change shows up on the next check.
            /// </summary>
            bool IPollerStatusCallback.HasLicense()
            {
                return controller.serverFeaturesService.IsFeatureLicensed(ServerFeature.AreAdvancedTriggersAllowed);
            }

            void IPollerStatusCallback.LogDebug(string message)
            {
                controller.logDebug($"{id} - {message}");
            }

            /// <summary>
            /// Removes the poller before disposing it. Only one TryRemove can succeed for a key, so
            /// a repeated Finalize finds nothing, logs and disposes nothing.
            /// </summary>
            void IPollerStatusCallback.Finalize()
            {
                if (controller.triggers.TryRemove(id, out var worker))
                {
                    try
                    {
                        controller.logDebug("Finalizing");
                        ((IDisposable)worker).Dispose();
                        controller.logDebug("Finalized");
                    }
                    catch (Exception exc)
                    {
                        // Errors from Dispose are logged and swallowed; the entry is already gone
                        // from the table, so the poller is not retried.
                        controller.logDebug($"Error During finalization. {exc.ToString()}");
                    }
                    return;
                }
                controller.logDebug("Poller not found for Finalize");
            }

            ValueTask<FSharpResult<RepositoryCachingDetails, Exception>> IPollerStatusCallback.RetrieveRepositoryTokenAsync()
            {
                // Each remaining member forwards to the matching static helper with the bound
                // controller and id, so the poller never needs to know its own key.
                return RepositoryCachingMachine(controller);
            }

            ValueTask IPollerStatusCallback.RaiseTaskBoundTriggerRaisedEvent(TriggerDataModel model)
            {
                return RaiseBoundTriggerMachine(controller, id, model);
            }

            ValueTask IPollerStatusCallback.RaiseTaskBoundTriggerFailedEvent(TriggerSourceConfiguration configuration, TriggerDataModel model, string error)
            {
                return RaiseFailedTriggerMachine(controller, id, configuration, model, error);
            }

            ValueTask IPollerStatusCallback.NotifyModelChanged(TriggerDataModel model)
            {
                return NotifyModelChangedMachine(controller, id, model);
            }

            ValueTask IPollerStatusCallback.SendCommandAsync(ExecutorWorkerLink link, PollerHostCommand command)
            {
                return SendCommandMachine(controller, id, link, command);
            }
        }
    }
}
