/*
 * Gives outside callers an asynchronous way into the coordinator. InitializeAsync hands the server
 * space to the listener controller. The notify methods each wrap their argument in a
 * TaskTriggerCoordinatorMessage and enqueue it in mailboxQueue for the event loop to dispatch. The
 * trigger methods instead pass a function from trigger id to Remove, Restart or Reset to the
 * action helpers.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    #region Notification coordinator

    public partial class
        SpaceServiceNotificationCoordinator
    {
        /// <summary>
        /// Called when the TaskTriggerCoordinator has been started.
        /// We can finish the configuration of our Listener.
        /// </summary>
        public async Task
            InitializeAsync(IServerSpace serverSpace)
        {
            // The space is stored before the listener controller is initialized with it.
            this._serverSpace = serverSpace;
            await listenerController.InitializeAsync(serverSpace).ConfigureAwait(false);
        }

        public async Task
            ShutdownAsync()
        {
            // The shutdown message is enqueued before Complete, so it is the last message queued.
            // The event loop answers it by shutting down the listener controller.
            mailboxQueue
                .Enqueue(
                    TaskTriggerCoordinatorMessage
                        .ShutdownCoordinator);
            mailboxQueue.Complete();
        }

        /// <summary>
        /// Insert a server space notification in the task trigger mailbox.
        /// </summary>
        public async Task
            NotifyServerSpaceEvent(EventBase e)
        {
            mailboxQueue
                .Enqueue(TaskTriggerCoordinatorMessage
                    .NewServerEvent(e));
        }

        /// <summary>
        /// Like the other notify methods, this finishes once the message is queued, not once the
        /// loop has handled it.
        /// </summary>
        public async Task NotifyHostedExecutorMessageAsync(HostedExecutorMessageEnvelope msg)
        {
            mailboxQueue
                .Enqueue(
                    TaskTriggerCoordinatorMessage.NewHostedExecutorMessage(msg));
        }

        public async Task
            NotifyStandaloneWorkerFailure(Guid workerId)
        {
            mailboxQueue
                .Enqueue(TaskTriggerCoordinatorMessage
                    .NewWorkerFailed(workerId));
        }

        /// <summary>
        /// Used to request the roaming of a coordinated entity.
        /// </summary>
        public async Task
            NotifyInitiateRoaming(
                InitiateHandoverReason initiateRoamingReason)
        {
            // The roaming reason is sent as an InitiateHandover message, which the loop passes to
            // the listener controller's InitiateHandoverAsync.
            mailboxQueue
                .Enqueue(TaskTriggerCoordinatorMessage
                    .NewInitiateHandover(initiateRoamingReason));
        }

        public async Task
            RemoveTrigger(CompositeTriggerSourceId id)
        {
            await actionOnAllControllers(
                id,
                (ITriggerSourceController controller) => triggerId => controller.Remove(triggerId));
        }

        public async Task
            RestartTrigger(CompositeTriggerSourceId id)
        {
            // Restart goes through taskActionOnAllControllers, while Remove and Reset use
            // actionOnAllControllers.
            await taskActionOnAllControllers(
                id,
                (ITriggerSourceController controller) => triggerId => controller.Restart(triggerId));
        }

        public async Task
            ResetTrigger(CompositeTriggerSourceId id)
        {
            await actionOnAllControllers(
                id,
                (ITriggerSourceController controller) => triggerId => controller.Reset(triggerId));
        }
    }

    #endregion
}
