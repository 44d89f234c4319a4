/*
 * Keeps the Custom API Server platform, its credentials and each space's API server module in step
 * with events on the bus. Each handled event type leads to a fixed sequence of awaited service
 * calls. Space events switch or restart one space's module. Server startup and space reloads run a
 * full stop, initialize and start cycle. A license change or a space removal re-initializes the
 * platform and refreshes the module states. Spaces are looked up again by name, and an event whose
 * space cannot be found is skipped.
 */
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiServerCredentials;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// Keeps the Custom API Server and its per-space configurations in line with space, license and server events.
    /// </summary>
    public class ApiServerConfigurationsEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
        private readonly IApiServerCredentialsService _apiServerCredentialsService;
        private readonly IApiServerPlatformService _apiServerPlatformService;
        private readonly ISpacesService _spacesService;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public ApiServerConfigurationsEventHub(
            IApiServerModulesOrchestrator apiServerModulesOrchestrator,
            IApiServerCredentialsService apiServerCredentialsService,
            IApiServerPlatformService apiServerPlatformService,
            ISpacesService spacesService,
            IInitiatorContextFactory initiatorContextFactory,
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus)
            : base(
                queue: queue,
                directLogger: directLogger,
                eventBus: eventBus)
        {
            _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
            _apiServerCredentialsService = apiServerCredentialsService;
            _apiServerPlatformService = apiServerPlatformService;
            _spacesService = spacesService;
            _initiatorContextFactory = initiatorContextFactory;
        }

        /// <inheritdoc/>
        public override async Task HandleAsync(EventBase message)
        {
            // Types not listed below fall through the switch with no effect.
            switch (message)
            {
                case SpaceFeatureRestartRequestedEvent newSpaceFeaturesEvent:
                    {
                        // Restart requests for other space features are also delivered here, so
                        // they are filtered out first.
                        if (!newSpaceFeaturesEvent.SpaceFeatureType.IsApiServer)
                            break;

                        // A restart is skipped when the feature is disabled in the event's own
                        // feature set; turning it on or off is handled through the
                        // configuration-changed path.
                        if (!newSpaceFeaturesEvent.SpaceFeatures.ApiServer.IsEnabled)
                            break;

                        // The space is looked up by name, so a space removed before this event is
                        // handled is skipped rather than restarted.
                        var space = _spacesService.TryGetSpace(spaceName: newSpaceFeaturesEvent.SpaceName);

                        if (!space.IsSome())
                            break;

                        await _apiServerModulesOrchestrator
                            .RestartAsync(space.Value)
                            .ConfigureAwait(false);

                        break;
                    }
                case SpaceCreatedEvent createdSpaceEvent:
                    {
                        var space = _spacesService.TryGetSpace(
                                spaceName: createdSpaceEvent.SpaceName);

                        if (!space.IsSome())
                            break;

                        // A new space gets whatever API server setting its stored features hold,
                        // which can be on or off.
                        await _apiServerModulesOrchestrator
                            .TurnOnOffConfiguration(
                                space: space.Value,
                                apiServerConfiguration: space.Value.SpaceFeatures.ApiServer)
                            .ConfigureAwait(false);

                        break;
                    }
                case SpaceConfigurationChangedEvent spaceChangedEvent:
                    {
                        // Only a change in the enabled flag matters here. Changes to other
                        // settings, or to other features, leave the module as it is.
                        if (spaceChangedEvent.New.SpaceFeatures.ApiServer.IsEnabled.Equals(
                                spaceChangedEvent.Old.SpaceFeatures.ApiServer.IsEnabled))
                        {
                            break;
                        }

                        var space = _spacesService.TryGetSpace(
                                spaceName: spaceChangedEvent.SpaceName);

                        if (!space.IsSome())
                            break;

                        // The New configuration from the event is applied, not the one read from
                        // the looked-up space.
                        await _apiServerModulesOrchestrator
                            .TurnOnOffConfiguration(
                                space: space.Value,
                                apiServerConfiguration: spaceChangedEvent.New.SpaceFeatures.ApiServer)
                            .ConfigureAwait(false);

                        break;
                    }
                case SpaceFinalizationEvent deletedSpacesEvent:
                    {
                        // The space object comes from the event rather than a name lookup, because
                        // the space is being removed. Passing a Disabled configuration turns its
                        // module off.
                        await _apiServerModulesOrchestrator
                            .TurnOnOffConfiguration(
                                space: deletedSpacesEvent.Space,
                                apiServerConfiguration: new FSLogic.Models.Spaces.ApiServerFeatureConfiguration(
                                    value: FSLogic.Models.Spaces.SpaceFeatureToggle.Disabled))
                            .ConfigureAwait(false);

                        // After the module is turned off, the platform is initialized again and
                        // all module states are refreshed, so they reflect the remaining spaces.
                        await _apiServerPlatformService
                            .InitAsync()
                            .ConfigureAwait(false);

                        await _apiServerModulesOrchestrator
                            .RefreshStatesAsync()
                            .ConfigureAwait(false);

                        break;
                    }
                case ServerCoreServicesStartedEvent:
                case SpacesRealoadedEvent:
                    {
                        try
                        {
                            // This is a full restart cycle: stop the platform, initialize the
                            // platform, then credentials, then modules, and start again. Each step
                            // waits for the one before it.
                            await _apiServerPlatformService.StopAsync().ConfigureAwait(false);

                            await _apiServerPlatformService.InitAsync().ConfigureAwait(false);

                            await _apiServerCredentialsService.InitAsync().ConfigureAwait(false);

                            await _apiServerModulesOrchestrator.InitAsync().ConfigureAwait(false);

                            await _apiServerPlatformService.StartAsync().ConfigureAwait(false);
                        }
                        finally
                        {
                            // The finally block still announces startup if a step above throws.
                            // The exception then continues to propagate. A space reload never
                            // produces this announcement.
                            if (message is ServerCoreServicesStartedEvent)
                            {
                                // Other components can wait for this event to learn that the API
                                // server service has finished its startup attempt.
                                Pipe.EnqueueEvent(
                                    new ApiServerServiceCoreStartedEvent(
                                        this._initiatorContextFactory.ForSystemModule<ApiServerConfigurationsEventHub>()));

                                Pipe.LogInfo(
                                    "Custom Api Server service started");
                            }
                        }

                        break;
                    }

                case ServerLicenseReEvaluatedEvent licenseReValidatedEvent:
                    {
                        // Re-evaluations that leave the license unchanged do nothing. A changed
                        // license re-initializes the platform and refreshes the module states.
                        if (licenseReValidatedEvent.Reason.IsLicenseChanged)
                        {
                            await _apiServerPlatformService.InitAsync()
                                .ConfigureAwait(false);

                            await _apiServerModulesOrchestrator.RefreshStatesAsync()
                                .ConfigureAwait(false);
                        }

                        break;
                    }
            }
        }

        /// <inheritdoc/>
        public override System.Type[] KnownMessageTypes =>
            new[]
            {
                typeof(SpaceConfigurationChangedEvent),
                typeof(ServerCoreServicesStartedEvent),
                typeof(SpacesRealoadedEvent),
                typeof(ServerLicenseReEvaluatedEvent),
                typeof(SpaceFeatureRestartRequestedEvent),
                typeof(SpaceCreatedEvent),
                typeof(SpaceFinalizationEvent)
            };
    }
}
