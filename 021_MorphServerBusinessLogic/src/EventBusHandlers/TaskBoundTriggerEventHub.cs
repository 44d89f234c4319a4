/*
 * Feeds the bound-trigger task executor from the event bus. A deleted space or task is passed to
 * DestroyAsync, and a raised task-bound trigger is turned into a StartTask message for
 * ProcessAsync. Each executor call is awaited before its case ends.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class TaskBoundTriggerEventHub(
    IMailboxQueue<EventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    IBoundedTriggerTaskExecutor boundedTriggerTaskExecutor
) : QueuedSingleEventHandlerBase<EventBase>(queue, directLogger, eventBus), IStopOnServerShutdown
{
    /// <summary>
    /// Set to true when ServerStartedEvent arrives and not reset anywhere in this class.
    /// </summary>
    private bool _serverStarted;
    private readonly IBoundedTriggerTaskExecutor _boundedTriggerTaskExecutor = boundedTriggerTaskExecutor;

    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            case SpaceTasksFeatureStateChanged:
                break;
            case SpaceDeletedEvent spaceDeletedEvent:
				await _boundedTriggerTaskExecutor.DestroyAsync(spaceDeletedEvent.SpaceName).ConfigureAwait(false);
                break;
            case TaskDeletedEvent taskDeletedEvent:
                // Task deletion identifies the space by its normalised name together with the task
                // id, while space deletion passes only SpaceName.
                await _boundedTriggerTaskExecutor.DestroyAsync(taskDeletedEvent.Space.NameNormalized, taskDeletedEvent.TaskId)
                    .ConfigureAwait(false);
                break;
            case TaskBoundTriggerRaisedEvent taskBoundTriggerRaisedEvent:
                // The executor receives only these four values: the event's initiator context,
                // space id, task id and trigger configuration. The rest of the trigger data model
                // is not passed on.
                await _boundedTriggerTaskExecutor.ProcessAsync(new TaskTriggerHandlerMessage.StartTask(taskBoundTriggerRaisedEvent.InitiatorContext,
                        taskBoundTriggerRaisedEvent.SpaceId,
                        taskBoundTriggerRaisedEvent.TaskId,
                        taskBoundTriggerRaisedEvent.TriggerDataModel.Configuration))
                    .ConfigureAwait(false);
                break;
            case ServerStartedEvent:
				_serverStarted = true;
				break;
        }
    }

    public override Type[] KnownMessageTypes =>
    [
        typeof(ServerStartedEvent),
		typeof(SpaceTasksFeatureStateChanged),
        typeof(TaskDeletedEvent),
		typeof(SpaceDeletedEvent),
		typeof(TaskBoundTriggerRaisedEvent),
    ];
}
