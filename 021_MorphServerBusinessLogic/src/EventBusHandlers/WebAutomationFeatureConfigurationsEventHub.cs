/*
 * Keeps each space's web automation service in step with server, gateway, license and space events
 * by delegating to the web automation orchestrator. For each event type HandleAsync chooses one
 * action: restart the services of enabled spaces, turn one space's configuration on or off,
 * initialise the orchestrator, or refresh all states. Spaces are looked up again through the
 * spaces service, so an event naming a space that cannot be found does nothing. After initialising
 * on server core start, the handler puts its own started event back on the pipe.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers;

using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using Serilog;

using System.Threading.Tasks;

public class WebAutomationFeatureConfigurationsEventHub : QueuedSingleEventHandlerBase<EventBase>
{
    private readonly ISpaceWebAutomationServicesOrchestrator _spaceWebAutomationServicesOrchestrator;
    private readonly ISpacesService _spacesService;
    private readonly IInitiatorContextFactory _initiatorContextFactory;

    public WebAutomationFeatureConfigurationsEventHub(ISpaceWebAutomationServicesOrchestrator spaceWebAutomationServicesOrchestrator,
        ISpacesService spacesService,
        IMailboxQueue<EventBase> queue,
        IServerLogger directLogger, IInitiatorContextFactory initiatorContextFactory,
        IEventBusService eventBus) : base(queue, directLogger, eventBus)
    {
        _spaceWebAutomationServicesOrchestrator = spaceWebAutomationServicesOrchestrator;
        _spacesService = spacesService;
        _initiatorContextFactory = initiatorContextFactory;
    }

    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            // Every space with web automation enabled is restarted in turn, each restart awaited
            // before the next. An exception from one restart leaves the remaining spaces
            // unrestarted.
            case GatewayConfigurationChanged:

                foreach (var serverSpace in _spacesService.Spaces)
                {

                    if (serverSpace.SpaceFeatures.WebAutomation.IsEnabled)
                    {
                        await _spaceWebAutomationServicesOrchestrator.RestartAsync(serverSpace, serverSpace.SpaceFeatures.WebAutomation).ConfigureAwait(false);
                    }
                }
                break;

            case SpaceFeatureRestartRequestedEvent spaceFeatureRestartRequestedEvent:
                // Restart requests for other feature types also arrive here and are ignored.
                if (spaceFeatureRestartRequestedEvent.SpaceFeatureType.IsWebAutomation)
                {
                    var space = _spacesService.TryGetSpace(spaceFeatureRestartRequestedEvent.SpaceName);
                    if (Morph.FSContracts.OptionExt.IsSome(space))
                    {
                        await _spaceWebAutomationServicesOrchestrator.RestartAsync(space.Value, space.Value.SpaceFeatures.WebAutomation).ConfigureAwait(false);
                    }
                }

                break;
            case SpaceCreatedEvent spaceCreatedEvent:
                // A newly created space has its stored web automation settings passed to
                // TurnOnOffConfiguration.
                var createdSpace = _spacesService.TryGetSpace(spaceCreatedEvent.SpaceName);
                if (Morph.FSContracts.OptionExt.IsSome(createdSpace))
                {
                    await _spaceWebAutomationServicesOrchestrator.TurnOnOffConfiguration(createdSpace.Value, createdSpace.Value.SpaceFeatures.WebAutomation).ConfigureAwait(false);
                }
                break;
            case SpaceConfigurationChangedEvent spaceConfigurationChanged:

                // Only a change in IsEnabled triggers a call. For example, if old is true and new
                // is true, other setting changes cause nothing here. If old is false and new is
                // true, the new settings are applied.
                if (spaceConfigurationChanged.New.SpaceFeatures.WebAutomation.IsEnabled.Equals(spaceConfigurationChanged.Old.SpaceFeatures.WebAutomation.IsEnabled) is false)
                {
                    var space = _spacesService.TryGetSpace(spaceConfigurationChanged.SpaceName);
                    if (Morph.FSContracts.OptionExt.IsSome(space))
                    {
                        // The settings passed are the new ones carried by the event, not those
                        // read from the looked-up space.
                        await _spaceWebAutomationServicesOrchestrator.TurnOnOffConfiguration(space.Value, spaceConfigurationChanged.New.SpaceFeatures.WebAutomation)
                            .ConfigureAwait(false);
                    }
                }

                break;
            case ServerCoreServicesStartedEvent:
            case SpacesRealoadedEvent:

                // The finally block still enqueues the started event and logs it on core start
                // even if InitAsync throws. The exception then propagates after that.
                try
                {

                    await _spaceWebAutomationServicesOrchestrator.InitAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    // A spaces reload runs InitAsync again but does not publish the started event
                    // a second time.
                    if (message is ServerCoreServicesStartedEvent)
                    {
                        Pipe.EnqueueEvent(new WebAutomationServiceCoreStartedEvent(_initiatorContextFactory.ForSystemModule<WebAutomationServiceCoreStartedEvent>()));
                        Pipe.LogInfo("WebAutomation service started");
                    }
                }

                break;
            case ServerLicenseReEvaluatedEvent:
            case SpaceFinalizationEvent: //If a user toggles off a space - we are enforcing webtasks deactivation
                // RefreshStatesAsync takes no space, so a single finalized space or a license
                // re-evaluation refreshes the orchestrator's state for every space.
                await _spaceWebAutomationServicesOrchestrator.RefreshStatesAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                break;
            default:
                break; //Do nothing
        }


    }


    public override Type[] KnownMessageTypes => new[] { typeof(SpaceConfigurationChangedEvent), typeof(ServerCoreServicesStartedEvent), typeof(SpacesRealoadedEvent), typeof(ServerLicenseReEvaluatedEvent), typeof(SpaceFeatureRestartRequestedEvent), typeof(SpaceCreatedEvent), typeof(SpaceFinalizationEvent), typeof(GatewayConfigurationChanged) };
}
