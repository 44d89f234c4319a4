/*
 * Keeps the space tasks feature in step with space and server events by driving the tasks services
 * orchestrator. Restart and creation events re-read the space by name and use its current tasks
 * settings, while a change of the enabled flag uses the new settings carried by the event. Server
 * start and space reload both re-initialise the orchestrator, but only server start then announces
 * that the tasks service has started. License re-evaluation refreshes the orchestrator's states.
 */
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using FSLogic.Models;
using FSLogic.Models.Spaces;

public class SpaceTasksConfigurationsEventHub(
    ISpaceTasksServicesOrchestrator tasksServicesOrchestrator,
    ISpacesService spacesService,
    IMailboxQueue<EventBase> queue,
    IServerLogger directLogger,
    IInitiatorContextFactory initiatorContextFactory,
    IEventBusService eventBus)
    : QueuedSingleEventHandlerBase<EventBase>(queue, directLogger, eventBus)
{
    private readonly ISpaceTasksServicesOrchestrator _tasksServicesOrchestrator = tasksServicesOrchestrator;
    private readonly ISpacesService _spacesService = spacesService;
    private readonly IInitiatorContextFactory _initiatorContextFactory = initiatorContextFactory;

    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            // A restart requested for any other feature type fails this pattern; the tasks
            // settings come from the space, not from the event.
            case SpaceFeatureRestartRequestedEvent { SpaceFeatureType.IsSpaceTasks: true } restartEvent:
                var gotSpace = _spacesService.TryGetSpace(restartEvent.SpaceName);
                if (FSharpOption<IServerSpace>.get_IsSome(gotSpace))
                    await _tasksServicesOrchestrator.RestartAsync(gotSpace.Value,
                        gotSpace.Value.SpaceFeatures.Tasks).ConfigureAwait(false);
                break;
            case SpaceCreatedEvent createdSpace:
                var space = _spacesService.TryGetSpace(createdSpace.SpaceName);
                if (FSharpOption<IServerSpace>.get_IsSome(space))
                    await _tasksServicesOrchestrator
                        .TurnOnOffConfiguration(space.Value, space.Value.SpaceFeatures.Tasks)
                        .ConfigureAwait(false);
                break;
            case SpaceConfigurationChangedEvent systemConfigurationChangedEvent:
                // Only a flip of the tasks enabled flag is acted on; any other configuration
                // change breaks out here.
                if (systemConfigurationChangedEvent.New.SpaceFeatures.Tasks.IsEnabled ==
                    systemConfigurationChangedEvent.Old.SpaceFeatures.Tasks.IsEnabled)
                    break;
                var settingsSpace = _spacesService.TryGetSpace(systemConfigurationChangedEvent.SpaceName);
                if (FSharpOption<IServerSpace>.get_IsSome(settingsSpace))
                    await _tasksServicesOrchestrator.TurnOnOffConfiguration(settingsSpace.Value,
                        systemConfigurationChangedEvent.New.SpaceFeatures.Tasks).ConfigureAwait(false);
                break;
            case ServerCoreServicesStartedEvent or SpacesRealoadedEvent:
                // The finally block enqueues TasksServiceCoreStartedEvent and logs even when
                // InitAsync throws, and the exception still propagates afterwards; a space reload
                // runs the same init but announces nothing.
                try
                {
                    await _tasksServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    if (message is ServerCoreServicesStartedEvent)
                    {
                        // The event carries an initiator context for this hub as a system module.
                        Pipe.EnqueueEvent(new TasksServiceCoreStartedEvent(_initiatorContextFactory
                            .ForSystemModule<SpaceTasksConfigurationsEventHub>()));
                        Pipe.LogInfo("Space tasks service started");
                    }
                }
                
                break;
            case ServerLicenseReEvaluatedEvent:
                // No reason filter is applied, so every license re-evaluation refreshes the
                // orchestrator's states.
                await _tasksServicesOrchestrator.RefreshStatesAsync(CancellationToken.None).ConfigureAwait(false);
                break;
        }
    }

    public override Type[] KnownMessageTypes =>
    [
        typeof(SpaceConfigurationChangedEvent),
        typeof(ServerCoreServicesStartedEvent),
        typeof(SpacesRealoadedEvent),
        typeof(ServerLicenseReEvaluatedEvent),
        typeof(SpaceFeatureRestartRequestedEvent),
        typeof(SpaceCreatedEvent),
    ];
}
