/*
 * Turns task and space events taken from a mailbox queue into dashboard notifications for each
 * space. HandleAsync switches on the runtime type of the event. Events about a single task look
 * the task up again, load its trigger models, and send a TasksCreated or TasksUpdated notification
 * that includes the count of its active scheduled runs. Deletions and collection-wide events send
 * lighter notifications that need no lookup. KnownMessageTypes lists the same fifteen event types
 * the switch handles, and any other message falls through the switch with no effect.
 */
using System;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputationServices;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers.SignalRNotification
{
    /// <summary>
    /// Dashboard's hub/feed of tasks collection per space
    /// </summary>
    public sealed class TasksCollectionDashboardSignalREventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
    {
        /// <summary>
        /// Set once in the constructor and only read afterwards; they supply task lookups, space
        /// resolution, run counts and the outgoing notifications.
        /// </summary>
        private readonly INotificationsService _notificationsService;
        private readonly IComputationsCollection _computationsCollection;
        private readonly ISpaceTasksService _spaceTasksService;
        private readonly ISpacesService _spacesService;

        public TasksCollectionDashboardSignalREventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus, INotificationsService notificationsService,
            IComputationsCollection computationsCollection, ISpaceTasksService spaceTasksService, ISpacesService spacesService) : base(queue, directLogger, eventBus)
        {
            _notificationsService = notificationsService;
            _computationsCollection = computationsCollection;
            _spaceTasksService = spaceTasksService;
            _spacesService = spacesService;
        }

        /// <summary>
        /// Returns active computation runs sessions amount for given scheduled task run source in given server space
        /// </summary>
        public int GetActiveRunSessionsCount(IServerSpace serverSpace, ServerJob job)
        {
            // Counts only computations whose source is a regular task with this job's ID, within
            // the space identified by its normalized name, so manual or other-source runs of the
            // same task are not included.
            return _computationsCollection.GetActiveCountPerEventSource(serverSpace.NameNormalized, RunSessionSourceType.NewRegularTask(job.ID));
        }

        /// <inheritdoc />
        public override async Task HandleAsync(EventBase message)
        {
            switch (message)
            {
                // Forwarded as is, with the space name and the changed groups, because no single
                // task needs to be re-read.
                case TaskGroupsMultipleChangesEvent evt:
                    _notificationsService.TasksGroupsChanged(evt.Space.Name, evt.TaskGroups);
                    break;
                case TaskTriggeredEvent evt:
                    {
                        // Only triggers from the System initiator whose subtype is the scheduler
                        // produce a notification; triggers started any other way are dropped
                        // without a message.
                        if (evt.InitiatorContext.Initiator is InitiatorType.System system)
                        {
                            if (system.Item.Subtype.IsScheduler)
                            {
                                // MatchSomeAsync runs the lambda only when the option holds a
                                // task, so a task removed before this event is handled sends
                                // nothing.
                                await _spaceTasksService.GetSpaceTaskOption(evt.Space, evt.TaskId).MatchSomeAsync(async job =>
                                {
                                    // Trigger models are fetched by the task's trigger IDs so the
                                    // notification carries the current trigger state next to the
                                    // task.
                                    var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(evt.Space).TriggersCoordinator.GetMany(job.TriggersIds);
                                    _notificationsService.TasksUpdated(evt.Space, job, GetActiveRunSessionsCount(evt.Space, job), triggersDataModels);
                                });
                            }
                        }
                    }
                    break;
                case TaskGroupChangedChangedEvent evt:
                    // Group changes, trigger create/update/delete and task updates all refresh one
                    // task the same way, so they share NotifyTaskChanged.
                    await NotifyTaskChanged(evt.Space, evt.TaskId);
                    break;
                case TaskTriggerCreatedEvent evt:
                    await NotifyTaskChanged(evt.Space, evt.TaskId);
                    break;
                case TaskTriggerUpdatedEvent evt:
                    await NotifyTaskChanged(evt.Space, evt.TaskId);
                    break;
                case TaskTriggerDeletedEvent evt:
                    await NotifyTaskChanged(evt.Space, evt.TaskId);
                    break;
                case TaskUpdatedEvent evt:
                    await NotifyTaskChanged(evt.Space, evt.TaskId);
                    break;
                case TaskDisabledEvent evt:
                    // Does the same work as NotifyTaskChanged, but inline and without its null
                    // check on the space.
                    await _spaceTasksService.GetSpaceTaskOption(evt.Space, evt.TaskId).MatchSomeAsync(async job =>
                    {
                        var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(evt.Space).TriggersCoordinator.GetMany(job.TriggersIds);
                        _notificationsService.TasksUpdated(evt.Space, job, GetActiveRunSessionsCount(evt.Space, job), triggersDataModels);
                    });
                    break;
                case TaskEnabledEvent evt:
                    await _spaceTasksService.GetSpaceTaskOption(evt.Space, evt.TaskId).MatchSomeAsync(async job =>
                    {
                        var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(evt.Space).TriggersCoordinator.GetMany(job.TriggersIds);
                        _notificationsService.TasksUpdated(evt.Space, job, GetActiveRunSessionsCount(evt.Space, job), triggersDataModels);
                    });
                    break;
                case TaskDeletedEvent evt:
                    // The task is already gone, so only its ID is sent and no lookup is attempted.
                    _notificationsService.TasksDeleted(evt.Space, evt.TaskId);
                    break;
                case TaskCreatedEvent evt:
                    // Same lookup as an update, but the dashboard is told the task is new through
                    // TasksCreated.
                    await _spaceTasksService.GetSpaceTaskOption(evt.Space, evt.TaskId).MatchSomeAsync(async job =>
                    {
                        var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(evt.Space).TriggersCoordinator.GetMany(job.TriggersIds);
                        _notificationsService.TasksCreated(evt.Space, job, GetActiveRunSessionsCount(evt.Space, job), triggersDataModels);
                    });
                    break;
                case TaskBoundTriggerModelChangedEvent evt:
                    {
                        // This event carries only a space ID, so the space is resolved first; if
                        // it cannot be found, ValueOrThrowException throws with the given message
                        // and the exception leaves HandleAsync before any notification is sent.
                        var space = _spacesService.TryGetSpace(evt.SpaceId).ValueOrThrowException("Space not found");

                        await _spaceTasksService.GetSpaceTaskOption(space, evt.TaskId).MatchSomeAsync(async job =>
                        {
                            var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(space).TriggersCoordinator.GetMany(job.TriggersIds);
                            _notificationsService.TasksUpdated(space, job, GetActiveRunSessionsCount(space, job), triggersDataModels);
                        });
                    }
                    break;
                case SpaceTasksReloadedEvent evt:
                    // Reloads, feature state changes and newly appeared spaces affect the whole
                    // collection, so only the space name is sent rather than details of any task.
                    _notificationsService.TasksCollectionChanged(evt.SpaceName);
                    break;
                case SpaceTasksFeatureStateChanged evt:
                    _notificationsService.TasksCollectionChanged(evt.SpaceName);
                    break;
                case SpaceAppearedEvent evt:
                    _notificationsService.TasksCollectionChanged(evt.SpaceName);
                    break;
            }
        }


        private async Task NotifyTaskChanged(IServerSpace space, Guid taskId)
        {
            // Fails fast before any lookup, because the space is needed both to find the task and
            // to count its runs.
            if (space == null)
            {
                throw new ArgumentNullException(nameof(space));
            }

            // A missing task is not an error here: the option is simply empty and no update goes
            // out.
            await _spaceTasksService.GetSpaceTaskOption(space, taskId).MatchSomeAsync(async job =>
            {
                var triggersDataModels = await _spaceTasksService.GetComposedServerTaskFeature(space).TriggersCoordinator.GetMany(job.TriggersIds);
                // The run count is read at notification time, so it reflects runs active when the
                // event is processed rather than when it was raised.
                _notificationsService.TasksUpdated(space, job, GetActiveRunSessionsCount(space, job), triggersDataModels);
            });
        }


        /// <summary>Types of supported events in handler</summary>
        public override Type[] KnownMessageTypes => new[]
                                                    {
                                                        typeof(TaskCreatedEvent),
                                                        typeof(TaskUpdatedEvent),
                                                        typeof(TaskDeletedEvent),
                                                        typeof(SpaceAppearedEvent),
                                                        typeof(TaskTriggeredEvent),
                                                        typeof(TaskDisabledEvent),
                                                        typeof(TaskEnabledEvent),
                                                        typeof(SpaceTasksReloadedEvent),
                                                        typeof(SpaceTasksFeatureStateChanged),
                                                        typeof(TaskGroupsMultipleChangesEvent),
                                                        typeof(TaskGroupChangedChangedEvent),
                                                        typeof(TaskBoundTriggerModelChangedEvent),
                                                        typeof(TaskTriggerCreatedEvent),
                                                        typeof(TaskTriggerUpdatedEvent),
                                                        typeof(TaskTriggerDeletedEvent)
                                                    };
    }
}
