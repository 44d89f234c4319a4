/*
 * Starts, stops, restarts and refreshes the data catalog services in response to space and server
 * events. Space-level events look the space up by name and, when it exists, ask the orchestrator
 * to restart the catalog or to switch it on or off from the catalog settings. Server start and
 * space reload initialise the catalog platform and then the orchestrator. License re-evaluation
 * and space finalization initialise the platform and refresh the orchestrator states. Each call is
 * awaited in turn, so all work for an event ends before HandleAsync completes.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Services;
    using Morph.Server.FSLogic.EventBusHandlers;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Events.CatalogEvents;
    using Morph.Server.FSLogic.Events.SpaceEvents;
    using Morph.Server.FSLogic.Events.SystemEvents.Services;
    using Morph.Server.FSLogic.Events.UserEvents;
    using Morph.Server.FSLogic.Extensions;
    using Morph.FSContracts;
    using Morph.Server.FSLogic.Interfaces;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class CatalogConfigurationsEventHub:
        QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly ISpaceCatalogServicesOrchestrator _spaceCatalogServicesOrchestrator;
        private readonly ICatalogPlatformService _catalogPlatformService;
        private readonly ISpacesService _spacesService;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public CatalogConfigurationsEventHub(
            ISpaceCatalogServicesOrchestrator spaceCatalogServicesOrchestrator,
            ICatalogPlatformService catalogPlatformService,
            ISpacesService spacesService,
            IInitiatorContextFactory initiatorContextFactory,
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus)
        :
            base(queue, directLogger, eventBus)
        {
            _spaceCatalogServicesOrchestrator = spaceCatalogServicesOrchestrator;
            _catalogPlatformService = catalogPlatformService;
            _spacesService = spacesService;
            _initiatorContextFactory = initiatorContextFactory;
        }

        #region Overrides of QueuedSingleEventHandlerBase<EventBase>

        /// <inheritdoc />
        public override async Task HandleAsync(EventBase message)
        {
            switch (message)
            {
                // The when filter lets restart requests for other space features pass through the
                // switch unhandled.
                case SpaceFeatureRestartRequestedEvent featureRestartRequest when featureRestartRequest.SpaceFeatureType.IsDataCatalog:
                    var space_ = this._spacesService.TryGetSpace(featureRestartRequest.SpaceName);

                    // If no space of that name is found, the restart is skipped without logging.
                    if (space_.IsSome())
                    {
                        await _spaceCatalogServicesOrchestrator.RestartAsync(
                            space_.Value,
                            space_.Value.SpaceFeatures.DataCatalog).ConfigureAwait(false);
                    }

                    break;

                case SpaceCreatedEvent spaceCreatedEvent:
                    var space = this._spacesService.TryGetSpace(spaceCreatedEvent.SpaceName);

                    if (space.IsSome())
                    {
                        // A new space's catalog is switched on or off from the settings of the
                        // space as it is now loaded.
                        await _spaceCatalogServicesOrchestrator.TurnOnOffConfiguration(
                            space.Value,
                            space.Value.SpaceFeatures.DataCatalog).ConfigureAwait(false);
                    }

                    break;

                // Only a change of the catalog IsEnabled value reaches this case; any other
                // configuration change, including other catalog settings, is ignored. The New
                // settings from the event, not those of the looked-up space, are passed on.
                case SpaceConfigurationChangedEvent spaceConfigurationChangedEvent when !Equals(spaceConfigurationChangedEvent.New.SpaceFeatures.DataCatalog.IsEnabled, spaceConfigurationChangedEvent.Old.SpaceFeatures.DataCatalog.IsEnabled):
                    var obtainedSpace = this._spacesService.TryGetSpace(spaceConfigurationChangedEvent.SpaceName);

                    if (obtainedSpace.IsSome())
                    {
                        await _spaceCatalogServicesOrchestrator.TurnOnOffConfiguration(
                            obtainedSpace.Value,
                            spaceConfigurationChangedEvent.New.SpaceFeatures.DataCatalog).ConfigureAwait(false);
                    }
                    break;

                // Both events share one body, in which the platform is initialised before the
                // orchestrator.
                case ServerCoreServicesStartedEvent _:
                case SpacesRealoadedEvent _:
                    // The finally block queues the core-start announcement even when either
                    // initialisation throws; the exception still propagates once the event is
                    // queued.
                    try
                    {
                        await _catalogPlatformService.InitAsync().ConfigureAwait(false);
                        await _spaceCatalogServicesOrchestrator.InitAsync(CancellationToken.None).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Only the core-start event is announced; a spaces reload reinitialises
                        // without queuing another start event.
                        if (message is ServerCoreServicesStartedEvent)
                        {
                            Pipe.EnqueueEvent(
                                new DataCatalogServiceCoreStartedEvent(
                                    this._initiatorContextFactory.ForSystemModule<DataCatalogServiceCoreStartedEvent>()));

                            Pipe.LogInfo(
                                "Catalog service started");

                        }
                    }
                    break;

                case ServerLicenseReEvaluatedEvent _:
                case SpaceFinalizationEvent _:

                    {
                        // The platform InitAsync is called again each time, before
                        // RefreshStatesAsync.
                        await _catalogPlatformService.InitAsync().ConfigureAwait(false);
                        await _spaceCatalogServicesOrchestrator.RefreshStatesAsync(CancellationToken.None).ConfigureAwait(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Seven event types; filtering to data-catalog restarts and IsEnabled changes happens in
        /// the switch, not here.
        /// </summary>
        public override Type[] KnownMessageTypes { get; } =
            {
                typeof(SpaceConfigurationChangedEvent),
                typeof(ServerCoreServicesStartedEvent),
                typeof(SpacesRealoadedEvent),
                typeof(ServerLicenseReEvaluatedEvent),
                typeof(SpaceFeatureRestartRequestedEvent),
                typeof(SpaceCreatedEvent),
                typeof(SpaceFinalizationEvent),
            };

        #endregion Overrides of QueuedSingleEventHandlerBase<EventBase>
    }
}
