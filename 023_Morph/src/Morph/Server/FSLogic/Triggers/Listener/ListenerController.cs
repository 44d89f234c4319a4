using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Events.FileMonitor;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.FSLogic.Triggers.Listener
{
    /// <summary>
    /// The listener triggers of one space (the listener controller of the task trigger coordinator and of the service
    /// notification coordinator). Once processing has started, each enabled listener is registered on the trigger host
    /// of a worker leased for the space (RegisterListener, with the space's repository token and a run id of its own);
    /// the executor's messages come back through the coordinator's mailbox. A listener of a task raises
    /// TaskBoundTriggerRaisedEvent when its executor reports changes (it needs the advanced triggers licence); one of the
    /// server's services (a file watch of the file monitor) raises FileMonitorTriggeredEvent.
    /// </summary>
    public sealed class ListenerController : IEventListenerController
    {
        private readonly IEventBusPipe<ListenerController> eventBusPipe;
        private readonly ITriggerHostCommandDispatcher triggerHostCommandDispatcher;
        private readonly ISpaceSharedConnectorsService spaceSharedConnectorsService;
        private readonly IServerFeaturesService serverFeaturesService;
        private readonly IInitiatorContextFactory initiatorContextFactory;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private readonly Dictionary<CompositeTriggerSourceId, ListenerEntry> listeners = new Dictionary<CompositeTriggerSourceId, ListenerEntry>();
        private IServerSpace _serverSpace;
        private bool _processing;

        private sealed class ListenerEntry
        {
            public ListenerEntry(ListenerConfiguration configuration) => Configuration = configuration;

            public ListenerConfiguration Configuration { get; set; }
            public ILeasedTriggerWorker Worker { get; set; }
            public TriggerExecutorInstanceKey Key { get; set; }
            public TriggerExecutionId ExecutionId { get; set; }
            public FSharpOption<DateTime> LastTriggeredUtc { get; set; } = FSharpOption<DateTime>.None;
            public FSharpOption<DateTime> LastExecutionUtc { get; set; } = FSharpOption<DateTime>.None;
            public FSharpOption<string> LastErrorMessage { get; set; } = FSharpOption<string>.None;

            public TriggerDataModel ToModel() => new TriggerDataModel(
                new TriggerMetrics(LastTriggeredUtc, LastExecutionUtc, LastErrorMessage, FSharpOption<string>.None, false), Configuration, null);
        }

        public ListenerController(IEventBusPipe<ListenerController> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher,
            ISpaceSharedConnectorsService spaceSharedConnectorsService, IServerFeaturesService serverFeaturesService,
            IInitiatorContextFactory initiatorContextFactory)
        {
            this.eventBusPipe = eventBusPipe;
            this.triggerHostCommandDispatcher = triggerHostCommandDispatcher;
            this.spaceSharedConnectorsService = spaceSharedConnectorsService;
            this.serverFeaturesService = serverFeaturesService;
            this.initiatorContextFactory = initiatorContextFactory;
        }

        public Task InitializeAsync(IServerSpace space)
        {
            _serverSpace = space;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A running listener whose executor can take the new configuration is reconfigured; otherwise it is registered
        /// anew. An update keeps what the listener reports of its last firing.
        /// </summary>
        public Task<TriggerDataModel> CreateNewOrUpdate(ListenerConfiguration listenerConfiguration, CancellationToken ct) =>
            Locked(async () =>
            {
                if (!listeners.TryGetValue(listenerConfiguration.Id, out var entry))
                {
                    entry = new ListenerEntry(listenerConfiguration);
                    listeners[listenerConfiguration.Id] = entry;
                    await StartAsync(entry).ConfigureAwait(false);
                    return entry.ToModel();
                }
                var previous = entry.Configuration;
                entry.Configuration = listenerConfiguration;
                if (entry.Worker != null && IsEnabled(listenerConfiguration) && previous.CanReuseListenerExecutor(listenerConfiguration))
                {
                    await SendAsync(entry, ListenerHostCommand.NewReconfigureListener(listenerConfiguration)).ConfigureAwait(false);
                }
                else
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return entry.ToModel();
            });

        public ValueTask ReceiveHostedExecutorMessageAsync(HostedExecutorMessageEnvelope msg) =>
            new ValueTask(Locked(async () =>
            {
                // The router hands every message of the space to each coordinator: one for a listener this controller
                // does not run, or for a run it has left, is not for it.
                if (!listeners.TryGetValue(msg.HostedExecutorId.TriggerHookId, out var entry) || !Equals(entry.Key, msg.HostedExecutorId))
                    return 0;
                RenewLease(entry);
                switch (msg.Payload)
                {
                    case HostedExecutorMessage.Executed executed when Equals(executed.executionId, entry.ExecutionId):
                        entry.LastExecutionUtc = FSharpOption<DateTime>.Some(DateTime.UtcNow);
                        entry.LastErrorMessage = FSharpOption<string>.None;
                        if (executed.executionResult is TriggerExecutionResult.ExecutionFailed failed)
                            RaiseFailed(entry, failed.ex.Message);
                        else if (executed.executionResult.IsChangesDetected)
                            RaiseTriggered(entry);
                        break;
                    case HostedExecutorMessage.Failure failure:
                        RaiseFailed(entry, failure.failureMessage);
                        break;
                    case var ready when ready.IsReady:
                        entry.LastErrorMessage = FSharpOption<string>.None;
                        NotifyModelChanged(entry);
                        break;
                }
                return 0;
            }));

        /// <summary>
        /// Every running listener moves to a worker leased anew for the space (after a change of the space's run-as
        /// account or a restart of its worker).
        /// </summary>
        public ValueTask InitiateHandoverAsync(InitiateHandoverReason reason) =>
            new ValueTask(Locked(async () =>
            {
                foreach (var entry in listeners.Values.Where(e => e.Worker != null).ToArray())
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return 0;
            }));

        /// <summary>
        /// The listeners of a failed worker are registered on a worker leased anew; the failed one is not told.
        /// </summary>
        public ValueTask WorkerFailedAsync(Guid agentInstanceId) =>
            new ValueTask(Locked(async () =>
            {
                foreach (var entry in listeners.Values.Where(e => e.Worker != null && e.Worker.AgentInstanceId == agentInstanceId).ToArray())
                {
                    await StopAsync(entry, false).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return 0;
            }));

        public ValueTask ShutdownAsync() =>
            new ValueTask(Locked(async () =>
            {
                _processing = false;
                foreach (var entry in listeners.Values)
                    await StopAsync(entry, true).ConfigureAwait(false);
                return 0;
            }));

        public ValueTask Remove(CompositeTriggerSourceId id) =>
            new ValueTask(Locked(async () =>
            {
                if (listeners.Remove(id, out var entry))
                    await StopAsync(entry, true).ConfigureAwait(false);
                return 0;
            }));

        public Task Restart(CompositeTriggerSourceId id) =>
            Locked(async () =>
            {
                if (listeners.TryGetValue(id, out var entry))
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return 0;
            });

        /// <summary>
        /// Clears what the listener reports of its last firing and error.
        /// </summary>
        public ValueTask Reset(CompositeTriggerSourceId id) =>
            new ValueTask(Locked(() =>
            {
                if (listeners.TryGetValue(id, out var entry))
                {
                    entry.LastTriggeredUtc = FSharpOption<DateTime>.None;
                    entry.LastErrorMessage = FSharpOption<string>.None;
                }
                return Task.FromResult(0);
            }));

        public ValueTask<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids) =>
            new ValueTask<TriggerDataModel[]>(Locked(() =>
                Task.FromResult(ids.Select(id => listeners.TryGetValue(id, out var entry) ? entry.ToModel() : null).Where(m => m != null).ToArray())));

        public Task<FSharpOption<TriggerDataModel>> TryGetSingle(CompositeTriggerSourceId id, TriggerCaching triggerCaching) =>
            Locked(() => Task.FromResult(listeners.TryGetValue(id, out var entry) ? FSharpOption<TriggerDataModel>.Some(entry.ToModel()) : FSharpOption<TriggerDataModel>.None));

        public ValueTask<TriggerDataModel[]> GetAll() =>
            new ValueTask<TriggerDataModel[]>(Locked(() => Task.FromResult(listeners.Values.Select(e => e.ToModel()).ToArray())));

        public ValueTask StartProcessingAsync() =>
            new ValueTask(Locked(async () =>
            {
                _processing = true;
                foreach (var entry in listeners.Values.Where(e => e.Worker == null).ToArray())
                    await StartAsync(entry).ConfigureAwait(false);
                return 0;
            }));

        private async Task<T> Locked<T>(Func<Task<T>> action)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                return await action().ConfigureAwait(false);
            }
            finally
            {
                gate.Release();
            }
        }

        private static bool IsEnabled(ListenerConfiguration configuration) => configuration switch
        {
            FileSystemListenerConfiguration c => c.Switch.IsEnabled,
            FakeListenerConfiguration c => c.Switch.IsEnabled,
            _ => true
        };

        private async Task StartAsync(ListenerEntry entry)
        {
            var configuration = entry.Configuration;
            if (!_processing || !IsEnabled(configuration)) return;
            if (configuration.Id.TriggerOwner.IsJob && !serverFeaturesService.IsFeatureLicensed(ServerFeature.AreAdvancedTriggersAllowed))
            {
                RaiseFailed(entry, "The server licence does not allow listener triggers.");
                return;
            }
            var worker = triggerHostCommandDispatcher.TryAcquireWorker(_serverSpace);
            if (worker.IsError)
            {
                RaiseFailed(entry, worker.ErrorValue.Message);
                return;
            }
            var repositoryToken = spaceSharedConnectorsService.GetRepositoryCachingDetails(_serverSpace);
            if (repositoryToken.IsError)
            {
                worker.ResultValue.Dispose();
                RaiseFailed(entry, repositoryToken.ErrorValue.Message);
                return;
            }
            entry.Worker = worker.ResultValue;
            entry.Key = new TriggerExecutorInstanceKey(_serverSpace.NameNormalized, configuration.Id);
            entry.ExecutionId = TriggerExecutionId.FromString(Guid.NewGuid().ToString("D"));
            await SendAsync(entry, ListenerHostCommand.NewRegisterListener(configuration, repositoryToken.ResultValue, entry.ExecutionId)).ConfigureAwait(false);
        }

        /// <summary>
        /// Unregisters the listener from its worker (unless the worker is gone) and gives the lease back.
        /// </summary>
        private async Task StopAsync(ListenerEntry entry, bool unregister)
        {
            if (entry.Worker == null) return;
            if (unregister) await SendAsync(entry, ListenerHostCommand.UnregisterListener).ConfigureAwait(false);
            entry.Worker.Dispose();
            entry.Worker = null;
            entry.Key = null;
            entry.ExecutionId = null;
        }

        private Task SendAsync(ListenerEntry entry, ListenerHostCommand command) =>
            triggerHostCommandDispatcher.SendCommandAsync(new TriggerHostCommandEnvelope(entry.Worker,
                new TriggerHostCommandData(TriggerCommandId.NewTriggerCommandId(Guid.NewGuid()), TriggerHostCommand.NewListenerCommand(entry.Key, command))));

        /// <summary>
        /// A listener that reports keeps its lease (which otherwise runs out after a day).
        /// </summary>
        private void RenewLease(ListenerEntry entry)
        {
            try
            {
                entry.Worker?.Renew();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void RaiseTriggered(ListenerEntry entry)
        {
            var id = entry.Configuration.Id;
            entry.LastTriggeredUtc = FSharpOption<DateTime>.Some(DateTime.UtcNow);
            if (id.TriggerOwner is TriggerOwner.Job job)
            {
                var initiator = initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewTaskTrigger(_serverSpace.Name, id));
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerRaisedEvent(initiator, _serverSpace.NameNormalized, job.Item, entry.ToModel()));
            }
            else
            {
                eventBusPipe.EnqueueEvent(new FileMonitorTriggeredEvent(_serverSpace.NameNormalized, id));
            }
        }

        private void RaiseFailed(ListenerEntry entry, string error)
        {
            entry.LastErrorMessage = FSharpOption<string>.Some(error);
            var id = entry.Configuration.Id;
            if (id.TriggerOwner is TriggerOwner.Job job)
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerFailedEvent(initiatorContextFactory.ForSystemModule<ListenerController>(),
                    _serverSpace.NameNormalized, job.Item, entry.ToModel(), entry.Configuration, error));
            else
                eventBusPipe.LogWarn($"The listener {id.AsString()} of space {_serverSpace?.Name} failed: {error}");
        }

        private void NotifyModelChanged(ListenerEntry entry)
        {
            if (entry.Configuration.Id.TriggerOwner is TriggerOwner.Job job)
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerModelChangedEvent(initiatorContextFactory.ForSystemModule<ListenerController>(),
                    _serverSpace.NameNormalized, job.Item, entry.ToModel()));
        }
    }
}
