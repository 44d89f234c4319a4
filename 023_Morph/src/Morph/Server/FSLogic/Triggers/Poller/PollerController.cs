using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.FSLogic.Triggers.Poller
{
    /// <summary>
    /// The poller triggers of one space's tasks (the poller controller of the task trigger coordinator). Once processing
    /// has started, each enabled poller is registered on the trigger host of a worker leased for the space
    /// (RegisterPoller) and, every polling interval while no polling of it runs, asked to poll (ExecutePolling, with the
    /// space's repository token and a run id of its own); the executor's messages come back through the coordinator's
    /// mailbox. A polling that finds changes raises TaskBoundTriggerRaisedEvent; a failed one TaskBoundTriggerFailedEvent.
    /// Pollers of tasks need the advanced triggers licence (as the poller status callback's HasLicense asks). What a
    /// poller remembers between its pollings stays in the space's trigger data store; a reset or removal forgets it.
    /// </summary>
    public sealed class PollerController : IPollerController
    {
        private readonly IEventBusPipe<PollerController> eventBusPipe;
        private readonly ITriggerHostCommandDispatcher triggerHostCommandDispatcher;
        private readonly ISpaceSharedConnectorsService spaceSharedConnectorsService;
        private readonly IServerFeaturesService serverFeaturesService;
        private readonly IInitiatorContextFactory initiatorContextFactory;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private readonly Dictionary<CompositeTriggerSourceId, PollerEntry> pollers = new Dictionary<CompositeTriggerSourceId, PollerEntry>();
        private IServerSpace _serverSpace;
        private ITriggersDataStore _triggerDataStore;
        private bool _processing;

        private sealed class PollerEntry
        {
            public PollerEntry(PollerConfiguration configuration) => Configuration = configuration;

            public PollerConfiguration Configuration { get; set; }
            public ILeasedTriggerWorker Worker { get; set; }
            public TriggerExecutorInstanceKey Key { get; set; }
            public CancellationTokenSource Ticking { get; set; }
            public TriggerExecutionId ExecutionId { get; set; }
            public bool IsPolling { get; set; }
            public bool HasState { get; set; }
            public FSharpOption<DateTime> LastTriggeredUtc { get; set; } = FSharpOption<DateTime>.None;
            public FSharpOption<DateTime> LastExecutionUtc { get; set; } = FSharpOption<DateTime>.None;
            public FSharpOption<string> LastErrorMessage { get; set; } = FSharpOption<string>.None;
            public FSharpOption<string> NextExecutionUtcStr { get; set; } = FSharpOption<string>.None;

            public TriggerDataModel ToModel() => new TriggerDataModel(
                new TriggerMetrics(LastTriggeredUtc, LastExecutionUtc, LastErrorMessage, NextExecutionUtcStr, HasState), Configuration, null);
        }

        public PollerController(IEventBusPipe<PollerController> eventBusPipe, ITriggerHostCommandDispatcher triggerHostCommandDispatcher,
            ISpaceSharedConnectorsService spaceSharedConnectorsService, IServerFeaturesService serverFeaturesService,
            IInitiatorContextFactory initiatorContextFactory)
        {
            this.eventBusPipe = eventBusPipe;
            this.triggerHostCommandDispatcher = triggerHostCommandDispatcher;
            this.spaceSharedConnectorsService = spaceSharedConnectorsService;
            this.serverFeaturesService = serverFeaturesService;
            this.initiatorContextFactory = initiatorContextFactory;
        }

        public Task InitializeAsync(IServerSpace space, ITriggersDataStore triggerDataStore)
        {
            _serverSpace = space;
            _triggerDataStore = triggerDataStore;
            return Task.CompletedTask;
        }

        /// <summary>
        /// A running poller is reconfigured in its executor and keeps its interval anew; otherwise it is registered.
        /// </summary>
        public Task<TriggerDataModel> CreateNewOrUpdate(PollerConfiguration pollerConfiguration, CancellationToken ct) =>
            Locked(async () =>
            {
                if (!pollers.TryGetValue(pollerConfiguration.Id, out var entry))
                {
                    entry = new PollerEntry(pollerConfiguration);
                    pollers[pollerConfiguration.Id] = entry;
                    await StartAsync(entry).ConfigureAwait(false);
                    return entry.ToModel();
                }
                entry.Configuration = pollerConfiguration;
                if (entry.Worker != null && IsEnabled(pollerConfiguration))
                {
                    await SendAsync(entry, PollerHostCommand.NewReconfigurePoller(pollerConfiguration)).ConfigureAwait(false);
                    StartTicking(entry);
                }
                else
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return entry.ToModel();
            });

        public ValueTask ReceiveHostedExecutorMessageAsync(HostedExecutorMessageEnvelope msg) =>
            new ValueTask(Locked(() =>
            {
                // The router hands every message of the space to each coordinator: one for a poller this controller does
                // not run, or from an executor it has left, is not for it.
                if (!pollers.TryGetValue(msg.HostedExecutorId.TriggerHookId, out var entry) || !Equals(entry.Key, msg.HostedExecutorId))
                    return Task.FromResult(0);
                RenewLease(entry);
                switch (msg.Payload)
                {
                    case HostedExecutorMessage.Executed executed when Equals(executed.executionId, entry.ExecutionId):
                        entry.IsPolling = false;
                        entry.HasState = true;
                        entry.LastExecutionUtc = FSharpOption<DateTime>.Some(DateTime.UtcNow);
                        entry.LastErrorMessage = FSharpOption<string>.None;
                        if (executed.executionResult is TriggerExecutionResult.ExecutionFailed failed)
                            RaiseFailed(entry, failed.ex.Message);
                        else if (executed.executionResult.IsChangesDetected)
                            RaiseTriggered(entry);
                        else
                            NotifyModelChanged(entry);
                        break;
                    case HostedExecutorMessage.Failure failure:
                        entry.IsPolling = false;
                        RaiseFailed(entry, failure.failureMessage);
                        break;
                    case var ready when ready.IsReady:
                        entry.LastErrorMessage = FSharpOption<string>.None;
                        StartTicking(entry);
                        NotifyModelChanged(entry);
                        break;
                }
                return Task.FromResult(0);
            }));

        /// <summary>
        /// Every running poller moves to a worker leased anew for the space.
        /// </summary>
        public ValueTask InitiateHandoverAsync(InitiateHandoverReason reason) =>
            new ValueTask(Locked(async () =>
            {
                foreach (var entry in pollers.Values.Where(e => e.Worker != null).ToArray())
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return 0;
            }));

        /// <summary>
        /// The pollers of a failed worker are registered on a worker leased anew; the failed one is not told.
        /// </summary>
        public ValueTask WorkerFailedAsync(Guid agentInstanceId) =>
            new ValueTask(Locked(async () =>
            {
                foreach (var entry in pollers.Values.Where(e => e.Worker != null && e.Worker.AgentInstanceId == agentInstanceId).ToArray())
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
                foreach (var entry in pollers.Values)
                    await StopAsync(entry, true).ConfigureAwait(false);
                return 0;
            }));

        public ValueTask Remove(CompositeTriggerSourceId id) =>
            new ValueTask(Locked(async () =>
            {
                if (pollers.Remove(id, out var entry))
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await _triggerDataStore.RemoveAsync(id, CancellationToken.None).ConfigureAwait(false);
                }
                return 0;
            }));

        public Task Restart(CompositeTriggerSourceId id) =>
            Locked(async () =>
            {
                if (pollers.TryGetValue(id, out var entry))
                {
                    await StopAsync(entry, true).ConfigureAwait(false);
                    await StartAsync(entry).ConfigureAwait(false);
                }
                return 0;
            });

        /// <summary>
        /// Forgets what the poller remembered (its next polling starts anew) and what it reports of its last firing.
        /// </summary>
        public ValueTask Reset(CompositeTriggerSourceId id) =>
            new ValueTask(Locked(async () =>
            {
                if (pollers.TryGetValue(id, out var entry))
                {
                    await _triggerDataStore.RemoveAsync(id, CancellationToken.None).ConfigureAwait(false);
                    entry.HasState = false;
                    entry.LastTriggeredUtc = FSharpOption<DateTime>.None;
                    entry.LastErrorMessage = FSharpOption<string>.None;
                }
                return 0;
            }));

        public ValueTask<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids) =>
            new ValueTask<TriggerDataModel[]>(Locked(() =>
                Task.FromResult(ids.Select(id => pollers.TryGetValue(id, out var entry) ? entry.ToModel() : null).Where(m => m != null).ToArray())));

        public Task<FSharpOption<TriggerDataModel>> TryGetSingle(CompositeTriggerSourceId id, TriggerCaching triggerCaching) =>
            Locked(() => Task.FromResult(pollers.TryGetValue(id, out var entry) ? FSharpOption<TriggerDataModel>.Some(entry.ToModel()) : FSharpOption<TriggerDataModel>.None));

        public ValueTask<TriggerDataModel[]> GetAll() =>
            new ValueTask<TriggerDataModel[]>(Locked(() => Task.FromResult(pollers.Values.Select(e => e.ToModel()).ToArray())));

        public ValueTask StartProcessingAsync() =>
            new ValueTask(Locked(async () =>
            {
                _processing = true;
                foreach (var entry in pollers.Values.Where(e => e.Worker == null).ToArray())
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

        private static bool IsEnabled(PollerConfiguration configuration) => configuration switch
        {
            WebResponseChangedPollerConfiguration c => c.Switch.IsEnabled,
            DbRowsAddedPollerConfiguration c => c.Switch.IsEnabled,
            EmailReceivedPollerConfiguration c => c.Switch.IsEnabled,
            FakePollerConfiguration c => c.Switch.IsEnabled,
            _ => true
        };

        private async Task StartAsync(PollerEntry entry)
        {
            var configuration = entry.Configuration;
            if (!_processing || !IsEnabled(configuration)) return;
            if (configuration.Id.TriggerOwner.IsJob && !serverFeaturesService.IsFeatureLicensed(ServerFeature.AreAdvancedTriggersAllowed))
            {
                RaiseFailed(entry, "The server licence does not allow poller triggers.");
                return;
            }
            var worker = triggerHostCommandDispatcher.TryAcquireWorker(_serverSpace);
            if (worker.IsError)
            {
                RaiseFailed(entry, worker.ErrorValue.Message);
                return;
            }
            entry.Worker = worker.ResultValue;
            entry.Key = new TriggerExecutorInstanceKey(_serverSpace.NameNormalized, configuration.Id);
            await SendAsync(entry, PollerHostCommand.NewRegisterPoller(configuration)).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the polling, unregisters the poller from its worker (unless the worker is gone) and gives the lease back.
        /// </summary>
        private async Task StopAsync(PollerEntry entry, bool unregister)
        {
            entry.Ticking?.Cancel();
            entry.Ticking = null;
            entry.NextExecutionUtcStr = FSharpOption<string>.None;
            if (entry.Worker == null) return;
            if (unregister) await SendAsync(entry, PollerHostCommand.UnregisterPoller).ConfigureAwait(false);
            entry.Worker.Dispose();
            entry.Worker = null;
            entry.Key = null;
            entry.ExecutionId = null;
            entry.IsPolling = false;
        }

        private void StartTicking(PollerEntry entry)
        {
            entry.Ticking?.Cancel();
            var ticking = new CancellationTokenSource();
            entry.Ticking = ticking;
            _ = TickAsync(entry, ticking.Token);
        }

        /// <summary>
        /// Asks for a polling every interval; an interval that comes while the last polling still runs passes.
        /// </summary>
        private async Task TickAsync(PollerEntry entry, CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    var interval = entry.Configuration.pollingInterval.ToTimespan();
                    entry.NextExecutionUtcStr = FSharpOption<string>.Some(DateTime.UtcNow.Add(interval).ToString("o"));
                    await Task.Delay(interval, ct).ConfigureAwait(false);
                    await Locked(async () =>
                    {
                        if (ct.IsCancellationRequested || entry.Worker == null || entry.IsPolling) return 0;
                        var repositoryToken = spaceSharedConnectorsService.GetRepositoryCachingDetails(_serverSpace);
                        if (repositoryToken.IsError)
                        {
                            RaiseFailed(entry, repositoryToken.ErrorValue.Message);
                            return 0;
                        }
                        entry.IsPolling = true;
                        entry.ExecutionId = TriggerExecutionId.FromString(Guid.NewGuid().ToString("D"));
                        await SendAsync(entry, PollerHostCommand.NewExecutePolling(repositoryToken.ResultValue, entry.ExecutionId)).ConfigureAwait(false);
                        return 0;
                    }).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                eventBusPipe.LogException(ex, $"The poller {entry.Configuration.Id.AsString()} of space {_serverSpace?.Name} stopped polling");
            }
        }

        private Task SendAsync(PollerEntry entry, PollerHostCommand command) =>
            triggerHostCommandDispatcher.SendCommandAsync(new TriggerHostCommandEnvelope(entry.Worker,
                new TriggerHostCommandData(TriggerCommandId.NewTriggerCommandId(Guid.NewGuid()), TriggerHostCommand.NewPollerCommand(entry.Key, command))));

        /// <summary>
        /// A poller that reports keeps its lease (which otherwise runs out after a day).
        /// </summary>
        private static void RenewLease(PollerEntry entry)
        {
            try
            {
                entry.Worker?.Renew();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void RaiseTriggered(PollerEntry entry)
        {
            entry.LastTriggeredUtc = FSharpOption<DateTime>.Some(DateTime.UtcNow);
            if (entry.Configuration.Id.TriggerOwner is TriggerOwner.Job job)
            {
                var initiator = initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewTaskTrigger(_serverSpace.Name, entry.Configuration.Id));
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerRaisedEvent(initiator, _serverSpace.NameNormalized, job.Item, entry.ToModel()));
            }
        }

        private void RaiseFailed(PollerEntry entry, string error)
        {
            entry.LastErrorMessage = FSharpOption<string>.Some(error);
            if (entry.Configuration.Id.TriggerOwner is TriggerOwner.Job job)
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerFailedEvent(initiatorContextFactory.ForSystemModule<PollerController>(),
                    _serverSpace.NameNormalized, job.Item, entry.ToModel(), entry.Configuration, error));
            else
                eventBusPipe.LogWarn($"The poller {entry.Configuration.Id.AsString()} of space {_serverSpace?.Name} failed: {error}");
        }

        private void NotifyModelChanged(PollerEntry entry)
        {
            if (entry.Configuration.Id.TriggerOwner is TriggerOwner.Job job)
                eventBusPipe.EnqueueEvent(new TaskBoundTriggerModelChangedEvent(initiatorContextFactory.ForSystemModule<PollerController>(),
                    _serverSpace.NameNormalized, job.Item, entry.ToModel()));
        }
    }
}
