/*
 * Reacts to space events taken from its own SpaceEventBase queue. Spaces that appear, or whose
 * configuration changes, are handed to the validation service, and finalised spaces are disposed.
 * The first two cases fetch the space again by name from the spaces manager, so a space that is
 * already gone is skipped.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;

namespace Morph.Server.BusinessLogic.EventBusHandlers;

public sealed class SpacesListenerEventHub(
    IMailboxQueue<SpaceEventBase> queue,
    IServerLogger directLogger,
    IEventBusService eventBus,
    ISpaceValidationService spaceValidationService,
    ISpacesManager spacesManager
) : QueuedSingleEventHandlerBase<SpaceEventBase>(queue, directLogger, eventBus)
{
    private readonly ISpaceValidationService _spaceValidationService = spaceValidationService;
    private readonly ISpacesManager _spacesManager = spacesManager;

    /// <inheritdoc />
    public override Task HandleAsync(SpaceEventBase message)
    {
        switch (message)
        {
            case SpaceAppearedEvent spaceDetectedEvent:
                IServerSpace? gotSpace = _spacesManager.GetSpace(spaceDetectedEvent.SpaceName);

                if (gotSpace is not null)
                    _spaceValidationService.SpaceAppeared(gotSpace);
                break;
            case SpaceConfigurationChangedEvent spaceConfigChangedEvent:
                // A configuration change goes through the same SpaceAppeared call as a newly
                // appeared space.
                IServerSpace? configGotSpace = _spacesManager.GetSpace(spaceConfigChangedEvent.SpaceName);

                if (configGotSpace is not null)
                    _spaceValidationService.SpaceAppeared(configGotSpace);
                break;
            // Only a finalised space that implements IDisposable matches; finalisation events for
            // any other space are ignored.
            case SpaceFinalizationEvent { Space: IDisposable disposable }:
                disposable.Dispose();
                break;
        }

        // All work above is synchronous, so a completed task is returned.
        return Task.CompletedTask;
    }

    public override Type[] KnownMessageTypes =>
    [
        typeof(SpaceAppearedEvent),
        typeof(SpaceConfigurationChangedEvent),
        typeof(SpaceFinalizationEvent)
    ];
}
