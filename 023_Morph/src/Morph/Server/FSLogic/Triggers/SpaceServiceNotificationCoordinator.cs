using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Triggers
{
    /// <summary>
    /// The trigger coordinator of the service triggers of one space (the file watches of the file monitor service):
    /// its one trigger source is a listener controller. The pieces in SpaceServiceNotificationCoordinator.Notifications.cs (the notifications) and
    /// SpaceServiceNotificationCoordinator.EventLoop.cs (the event loop) read the fields held here; the interface members forward to
    /// them, and a message of the mailbox reaches the event loop once processing has started.
    /// </summary>
    public partial class SpaceServiceNotificationCoordinator : ISpaceServiceNotificationCoordinator,
        ICanConsumeAsync<TaskTriggerCoordinatorMessage>
    {
        internal IServerSpace _serverSpace;
        internal readonly IEventListenerController listenerController;
        internal readonly IMailboxQueue<TaskTriggerCoordinatorMessage> mailboxQueue;
        private readonly IEventBusPipe<SpaceServiceNotificationCoordinator> eventBusPipe;
        private readonly ITriggerSourceController[] controllers;

        public SpaceServiceNotificationCoordinator(IEventListenerController listenerController,
            IMailboxQueue<TaskTriggerCoordinatorMessage> mailboxQueue, IEventBusPipe<SpaceServiceNotificationCoordinator> eventBusPipe)
        {
            this.listenerController = listenerController;
            this.mailboxQueue = mailboxQueue;
            this.eventBusPipe = eventBusPipe;
            this.controllers = new ITriggerSourceController[] { listenerController };
        }

        public IServerSpace ServerSpace => _serverSpace;

        /// <summary>
        /// The service triggers keep no data of their own between runs, so the trigger store is not kept.
        /// </summary>
        Task ITriggerCoordinator.InitializeAsync(IServerSpace space, ITriggersDataStore triggerDataStore) => InitializeAsync(space);

        public async Task StartProcessingAsync()
        {
            mailboxQueue.SetConsumer(this);
            await listenerController.StartProcessingAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Creates or updates a trigger; the listener controller runs listener configurations only.
        /// </summary>
        public Task<TriggerDataModel> PushTrigger(TriggerSourceConfiguration config, CancellationToken cancellationToken) =>
            config is ListenerConfiguration listener
                ? listenerController.CreateNewOrUpdate(listener, cancellationToken)
                : throw new NotSupportedException($"The service triggers of a space are listeners; {config.TriggerType} is none.");

        public async Task<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids) =>
            await listenerController.GetMany(ids).ConfigureAwait(false);

        /// <summary>
        /// TriggerCaching has no case that any caller names, so none is chosen (null).
        /// </summary>
        public Task<FSharpOption<TriggerDataModel>> TryGet(CompositeTriggerSourceId id) => listenerController.TryGetSingle(id, null);

        public Task Restart(CompositeTriggerSourceId id) => RestartTrigger(id);

        public Task Reset(CompositeTriggerSourceId id) => ResetTrigger(id);

        public Task Remove(CompositeTriggerSourceId id) => RemoveTrigger(id);

        public Task EnqueueHostedExecutorMessageAsync(HostedExecutorMessageEnvelope envelope) => NotifyHostedExecutorMessageAsync(envelope);

        public Task EnqueueWorkerFailed(Guid agentInstanceId) => NotifyStandaloneWorkerFailure(agentInstanceId);

        public Task InitiateHandoverAsync(InitiateHandoverReason reason) => NotifyInitiateRoaming(reason);

        public Task EnqueueEvent(EventBase @event) => NotifyServerSpaceEvent(@event);

        public Task HandleAsync(TaskTriggerCoordinatorMessage value) => handleMessageInLoopAsync(value);

        public Task HandleException(TaskTriggerCoordinatorMessage value, Exception ex)
        {
            eventBusPipe.LogException(ex, $"The service trigger coordinator of space {_serverSpace?.Name} failed to handle a {value?.GetType().Name} message.");
            return Task.CompletedTask;
        }

        internal async Task actionOnAllControllers(CompositeTriggerSourceId id, Func<ITriggerSourceController, Func<CompositeTriggerSourceId, ValueTask>> f)
        {
            foreach (var controller in controllers)
                await f(controller)(id).ConfigureAwait(false);
        }

        internal async Task taskActionOnAllControllers(CompositeTriggerSourceId id, Func<ITriggerSourceController, Func<CompositeTriggerSourceId, Task>> f)
        {
            foreach (var controller in controllers)
                await f(controller)(id).ConfigureAwait(false);
        }
    }
}
