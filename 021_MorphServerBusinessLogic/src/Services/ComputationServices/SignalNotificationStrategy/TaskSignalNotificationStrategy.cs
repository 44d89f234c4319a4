/*
 * Adds task-list updates to the generic notifications for computations tied to a server job. When
 * such a computation appears or disappears, the base notification is sent first. Then the job's
 * triggers are loaded through the space's composed task feature, and TasksUpdated is sent with the
 * number of active computations for the computation's space and run-session source. Computations
 * with no server job get only the base notifications.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.FSContracts;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.SignalNotificationStrategy
{
    public sealed class TaskSignalNotificationStrategy : GenericSignalNotificationStrategy, IComputationSignalNotificationStrategy
    {
        private readonly IComputationsCollection _computationsCollection;
        private readonly ISpacesManager _spacesManager;
        private readonly ISpaceTasksService _spaceTasksService;
        /// <summary>
        /// A second reference to the same service the base class holds; unlike the base, this one
        /// is null-checked.
        /// </summary>
        private readonly INotificationsService _notificationsService;

        public override NotificationStrategyType NotificationStrategyType => NotificationStrategyType.Task;

        public TaskSignalNotificationStrategy
        (
            INotificationsService notificationsService,
            IComputationsCollection computationsCollection,
            ISpacesManager spacesManager,
            ISpaceTasksService spaceTasksService
        ) : base(notificationsService)
        {
            _notificationsService = notificationsService ?? throw new ArgumentNullException(nameof(notificationsService));
            _computationsCollection = computationsCollection ?? throw new ArgumentNullException(nameof(computationsCollection));
            // These two are stored without null checks.
            _spacesManager = spacesManager;
            _spaceTasksService = spaceTasksService;
        }

        public override async Task NotifyAppearing(IServerSpace space, Computation computation)
        {
            if (space == null)
                throw new ArgumentNullException(nameof(space));
            if (computation == null)
                throw new ArgumentNullException(nameof(computation));

            // The base runs first, so ComputationAppeared is always sent before TasksUpdated.
            await base.NotifyAppearing(space, computation).ConfigureAwait(false);

            // Runs only when the computation has a server job.
            await computation.ServerJob.MatchSomeAsync(async job =>
            {
                var triggers = await _spaceTasksService.GetComposedServerTaskFeature(space).TriggersCoordinator.GetMany(job.TriggersIds);
                // The active count is read at this moment, so it includes the computation that has
                // just appeared.
                _notificationsService.TasksUpdated(space, job, _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, computation.RunSessionSourceType), triggers);
            });

        }

        public override async Task ComputationDisappearingAsync(Computation computation)
        {
            await base.ComputationDisappearingAsync(computation);
            // The space is looked up by name; if it is gone, the task update is skipped, but the
            // base disappearance notice has already been sent.
            var space = _spacesManager.GetSpace(computation.SpaceName);
            if (space != null)
                await computation.ServerJob.MatchSomeAsync(
                async ljob =>
                {
                    var triggers = await _spaceTasksService.GetComposedServerTaskFeature(space).TriggersCoordinator.GetMany(ljob.TriggersIds);
                    // The task is read again by job id and that current version is sent, not the
                    // job captured on the computation; if the task no longer exists, no update is
                    // sent.
                    _spaceTasksService.GetSpaceTaskOption(space, ljob.ID).MatchSome(job =>
                    {
                        _notificationsService.TasksUpdated(space, job, _computationsCollection.GetActiveCountPerEventSource(space.NameNormalized, computation.RunSessionSourceType), triggers);
                    });
                });
        }
    }
}
