using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// The scheduler of the tasks' own schedules (a task's Schedule, beside the schedule triggers its trigger
    /// coordinator runs): it watches the tasks of every space whose task feature is on (the scheduler hub attaches and
    /// detaches them), and once started (on the server start) it looks every second for enabled tasks whose scheduled
    /// time has come; each is rescheduled first, then started through the computations as the scheduler's start of
    /// that task (InitiatorSystemSubtype.Scheduler), with the task's own parameters, as a trigger starts one.
    /// </summary>
    public class SchedulerManager
    {
        private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds(1);

        private readonly IServiceProvider _serviceProvider;
        private readonly ISpacesService _spacesService;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly IEventBusPipe<SchedulerManager> _eventBusPipe;
        private readonly ConcurrentDictionary<string, ServerTasksRepository> _repositories = new();
        private CancellationTokenSource _ticking;

        public SchedulerManager(IServiceProvider serviceProvider, ISpacesService spacesService, IInitiatorContextFactory initiatorContextFactory,
            IEventBusPipe<SchedulerManager> eventBusPipe)
        {
            _serviceProvider = serviceProvider;
            _spacesService = spacesService;
            _initiatorContextFactory = initiatorContextFactory;
            _eventBusPipe = eventBusPipe;
        }

        /// <summary>
        /// Whether the scheduler has been started (and not stopped since).
        /// </summary>
        public bool IsInitialized => _ticking != null;

        public void Start()
        {
            if (_ticking != null) return;
            var ticking = new CancellationTokenSource();
            _ticking = ticking;
            _ = RunAsync(ticking.Token);
        }

        public void Stop()
        {
            var ticking = Interlocked.Exchange(ref _ticking, null);
            ticking?.Cancel();
        }

        /// <summary>
        /// Watches the tasks of the repository's space (in place of the ones attached before for that space); each
        /// task gets its next scheduled time, and so does each task added to the space later.
        /// </summary>
        public void AttachTasks(IServerTasksRepository tasksRepository)
        {
            var repository = (ServerTasksRepository)tasksRepository;
            DetachTasks(repository.SpaceName);
            repository.SpaceTasks.OnJobsCollectionChanged += OnJobsCollectionChanged;
            _repositories[repository.SpaceNameNormalized] = repository;
            foreach (var job in repository.SpaceTasks.GetTasks())
                if (!job.IsRunning) job.Reschedule();
        }

        public void DetachTasks(string spaceName)
        {
            if (_repositories.TryRemove(SpaceBaseHelper.NormalizeName(spaceName), out var repository))
                repository.SpaceTasks.OnJobsCollectionChanged -= OnJobsCollectionChanged;
        }

        public void SpaceDisappeared(string spaceName) => DetachTasks(spaceName);

        private static void OnJobsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var job in e.NewItems?.OfType<ServerJob>() ?? Enumerable.Empty<ServerJob>())
                job.Reschedule();
        }

        private async Task RunAsync(CancellationToken ct)
        {
            try
            {
                while (!ct.IsCancellationRequested)
                {
                    StartDueTasks(DateTime.Now);
                    await Task.Delay(TickInterval, ct).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        internal void StartDueTasks(DateTime now)
        {
            foreach (var repository in _repositories.Values.ToArray())
            {
                foreach (var job in repository.SpaceTasks.GetTasks())
                {
                    if (job.IsDisabled || job.IsRunning) continue;
                    if (!(job.ScheduledTime is ScheduledTime.Time t) || t.Item > now) continue;
                    job.Reschedule();
                    _ = StartTaskAsync(repository.SpaceName, job);
                }
            }
        }

        private async Task StartTaskAsync(string spaceName, ServerJob job)
        {
            try
            {
                var space = _spacesService.TryGetSpace(spaceName);
                if (OptionExt.IsNone(space))
                {
                    _eventBusPipe.LogError($"Failed to start scheduled task {job.ID}: Space '{spaceName}' not found");
                    return;
                }
                var initiator = _initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewScheduler(job.ID));
                _eventBusPipe.LogDebug($"Starting scheduled task '{job.ID}' in space '{spaceName}'");
                await _serviceProvider.GetRequiredService<IComputationsManagementService>()
                    .StartTaskAsync(initiator, space.Value, job, new List<JobParameter>(), NoResultValidator.Instance, UploadContextId.NotSet, CausalityId.None)
                    .ConfigureAwait(false);
            }
            catch (ComputationStartForbiddenException)
            {
                _eventBusPipe.LogDebug($"Scheduled task '{job.ID}' initiation forbidden in space '{spaceName}'");
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Failed to start scheduled task '{job.ID}' in space '{spaceName}'.");
            }
        }
    }
}
