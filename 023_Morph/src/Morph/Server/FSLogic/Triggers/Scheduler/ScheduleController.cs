using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;

namespace Morph.Server.FSLogic.Triggers.Scheduler
{
    /// <summary>
    /// The schedule triggers of one space's tasks (the schedule controller the task trigger coordinator holds). Each
    /// trigger waits for the next time its schedule gives (local time, as the schedules count it) once the coordinator
    /// has started processing; at that time it raises TaskBoundTriggerRaisedEvent, which the task bound trigger hub
    /// turns into a start of the task through the computations. A disabled trigger is kept but does not wait.
    /// </summary>
    public sealed class ScheduleController : IScheduleController
    {
        /// <summary>
        /// Task.Delay takes at most about 24 days; a later next time is waited for in steps.
        /// </summary>
        private static readonly TimeSpan MaxDelay = TimeSpan.FromDays(1);

        private readonly IEventBusPipe<ScheduleController> _eventBusPipe;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly ConcurrentDictionary<CompositeTriggerSourceId, ScheduleEntry> _triggers = new();
        private IServerSpace _serverSpace;
        private bool _processing;

        private sealed class ScheduleEntry
        {
            public ScheduleEntry(Guid taskId, SchedulerConfiguration configuration)
            {
                TaskId = taskId;
                Configuration = configuration;
            }

            public Guid TaskId { get; }
            public SchedulerConfiguration Configuration { get; }
            public FSharpOption<DateTime> LastTriggeredUtc { get; set; } = FSharpOption<DateTime>.None;
            public FSharpOption<string> NextExecutionUtcStr { get; set; } = FSharpOption<string>.None;
            public CancellationTokenSource Ticking { get; set; }

            public TriggerDataModel ToModel() => new TriggerDataModel(
                new TriggerMetrics(LastTriggeredUtc, FSharpOption<DateTime>.None, FSharpOption<string>.None, NextExecutionUtcStr, false),
                Configuration, null);
        }

        public ScheduleController(IEventBusPipe<ScheduleController> eventBusPipe, IInitiatorContextFactory initiatorContextFactory)
        {
            _eventBusPipe = eventBusPipe;
            _initiatorContextFactory = initiatorContextFactory;
        }

        public Task InitializeAsync(IServerSpace space)
        {
            _serverSpace = space;
            return Task.CompletedTask;
        }

        public Task<TriggerDataModel> CreateNewOrUpdate(ServerJob job, SchedulerConfiguration schedulerConfiguration, CancellationToken ct)
        {
            var entry = new ScheduleEntry(job.ID, schedulerConfiguration);
            lock (_triggers)
            {
                // An update keeps when the trigger last fired and waits anew for the new schedule.
                if (_triggers.TryGetValue(schedulerConfiguration.Id, out var previous))
                {
                    previous.Ticking?.Cancel();
                    entry.LastTriggeredUtc = previous.LastTriggeredUtc;
                }
                _triggers[schedulerConfiguration.Id] = entry;
                if (_processing) StartTicking(schedulerConfiguration.Id, entry);
            }
            return Task.FromResult(entry.ToModel());
        }

        public Task StartScheduledTask(Guid taskId, CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime, ScheduleBase schedule)
        {
            // A tick of a trigger removed meanwhile starts nothing.
            if (!_triggers.TryGetValue(compositeTriggerSourceId, out var entry)) return Task.CompletedTask;
            entry.LastTriggeredUtc = FSharpOption<DateTime>.Some(DateTime.UtcNow);
            entry.NextExecutionUtcStr = nextStartTime == null ? FSharpOption<string>.None : FSharpOption<string>.Some(nextStartTime);
            var initiator = _initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewScheduler(taskId));
            _eventBusPipe.EnqueueEvent(new TaskBoundTriggerRaisedEvent(initiator, _serverSpace.NameNormalized, taskId, entry.ToModel()));
            return Task.CompletedTask;
        }

        public Task RefreshNextRunTime(Guid taskId, CompositeTriggerSourceId compositeTriggerSourceId, string nextStartTime)
        {
            if (!_triggers.TryGetValue(compositeTriggerSourceId, out var entry)) return Task.CompletedTask;
            entry.NextExecutionUtcStr = nextStartTime == null ? FSharpOption<string>.None : FSharpOption<string>.Some(nextStartTime);
            _eventBusPipe.EnqueueEvent(new TaskBoundTriggerModelChangedEvent(_initiatorContextFactory.ForSystemModule<ScheduleController>(),
                _serverSpace.NameNormalized, taskId, entry.ToModel()));
            return Task.CompletedTask;
        }

        public ValueTask Remove(CompositeTriggerSourceId id)
        {
            lock (_triggers)
            {
                if (_triggers.TryRemove(id, out var entry)) entry.Ticking?.Cancel();
            }
            return ValueTask.CompletedTask;
        }

        public Task Restart(CompositeTriggerSourceId id)
        {
            lock (_triggers)
            {
                if (_triggers.TryGetValue(id, out var entry) && _processing)
                {
                    entry.Ticking?.Cancel();
                    StartTicking(id, entry);
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clears what the trigger reports of its last firing.
        /// </summary>
        public ValueTask Reset(CompositeTriggerSourceId id)
        {
            if (_triggers.TryGetValue(id, out var entry)) entry.LastTriggeredUtc = FSharpOption<DateTime>.None;
            return ValueTask.CompletedTask;
        }

        public ValueTask<TriggerDataModel[]> GetMany(IEnumerable<CompositeTriggerSourceId> ids) =>
            ValueTask.FromResult(ids.Select(id => _triggers.TryGetValue(id, out var entry) ? entry.ToModel() : null).Where(m => m != null).ToArray());

        public Task<FSharpOption<TriggerDataModel>> TryGetSingle(CompositeTriggerSourceId id, TriggerCaching triggerCaching) =>
            Task.FromResult(_triggers.TryGetValue(id, out var entry) ? FSharpOption<TriggerDataModel>.Some(entry.ToModel()) : FSharpOption<TriggerDataModel>.None);

        public ValueTask<TriggerDataModel[]> GetAll() => ValueTask.FromResult(_triggers.Values.Select(e => e.ToModel()).ToArray());

        public ValueTask StartProcessingAsync()
        {
            lock (_triggers)
            {
                _processing = true;
                foreach (var pair in _triggers) StartTicking(pair.Key, pair.Value);
            }
            return ValueTask.CompletedTask;
        }

        private void StartTicking(CompositeTriggerSourceId id, ScheduleEntry entry)
        {
            if (entry.Configuration.Switch.IsDisabled)
            {
                entry.NextExecutionUtcStr = FSharpOption<string>.None;
                return;
            }
            var ticking = new CancellationTokenSource();
            entry.Ticking = ticking;
            _ = TickAsync(id, entry, ticking.Token);
        }

        private async Task TickAsync(CompositeTriggerSourceId id, ScheduleEntry entry, CancellationToken ct)
        {
            var schedule = entry.Configuration.Schedule;
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    if (!(schedule.NextScheduledTime(DateTime.Now) is ScheduledTime.Time next))
                    {
                        await RefreshNextRunTime(entry.TaskId, id, null).ConfigureAwait(false);
                        return;
                    }
                    var nextStartTime = next.Item.ToUniversalTime().ToString("o");
                    await RefreshNextRunTime(entry.TaskId, id, nextStartTime).ConfigureAwait(false);
                    // The next time is a local time (the schedules count it so); the wait is counted on the universal clock,
                    // as across a daylight saving change the local times differ by an hour from the time that passes.
                    var due = DateTime.SpecifyKind(next.Item, DateTimeKind.Local).ToUniversalTime();
                    for (var left = due - DateTime.UtcNow; left > TimeSpan.Zero; left = due - DateTime.UtcNow)
                    {
                        await Task.Delay(left > MaxDelay ? MaxDelay : left, ct).ConfigureAwait(false);
                    }
                    ct.ThrowIfCancellationRequested();
                    var following = schedule.NextScheduledTime(next.Item) is ScheduledTime.Time f ? f.Item.ToUniversalTime().ToString("o") : null;
                    await StartScheduledTask(entry.TaskId, id, following, schedule).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"The schedule trigger {id.AsString()} of task {entry.TaskId} stopped");
            }
        }
    }
}
