using System;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.Triggers
{
    #region Notification coordinator EVENT LOOP

    ///This is an event loop in charge of dispatching the messages received in its mailbox.
    ///It can be terminated by sending it a 'Shutdown' message.
    public partial class SpaceServiceNotificationCoordinator
    {
        /// <summary>
        /// Awaits the listener controller call for each message, so the returned task completes
        /// only after that message has been fully handled.
        /// </summary>
        async Task handleMessageInLoopAsync(TaskTriggerCoordinatorMessage message)
        {
            switch (message)
            {
                //Notification of a message sent to the task trigger context from within an executor using a Hosted executor mailbox.
                //It is forwarded to the listener controller.
                case TaskTriggerCoordinatorMessage.HostedExecutorMessage hostedExecutorMessage:
                    await this.listenerController
                        .ReceiveHostedExecutorMessageAsync(hostedExecutorMessage.Item);
                    break;

                //A handover was requested: it is forwarded to the listener controller.
                case TaskTriggerCoordinatorMessage.InitiateHandover initiateHandover:
                    await this.listenerController
                        .InitiateHandoverAsync(initiateHandover.Item);
                    break;

                //Respond to Standalone worker failure
                //When a scheduling worker is detected as failed, this is forwarded to the listener controller.
                case TaskTriggerCoordinatorMessage.WorkerFailed workerFailed:
                    await this.listenerController
                        .WorkerFailedAsync(workerFailed._workerId);
                    break;

                //The coordinator was shutdown.
                case var _ when message.IsShutdownCoordinator:
                    await this.listenerController
                        .ShutdownAsync();
                    break;
            }
        }
    }

    #endregion
}
