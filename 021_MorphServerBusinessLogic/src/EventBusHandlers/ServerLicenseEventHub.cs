/*
 * Reacts to server license events by rebuilding license details and reinitializing the per-user
 * and consumer-space dynamic license services. On initialization, the hub builds details from the
 * cached key, initializes both services and then notifies license listeners. On re-evaluation, the
 * hub builds details from the evaluated license. Only when the reason says the license changed
 * does it log, reinstall licenses on agents and notify. It then reinitializes both services on
 * every re-evaluation. The user service is always initialized before the consumer-spaces service.
 * Any other message type completes without effect.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.Notifications;
using Morph.Server.FSLogic.DynamicLicensing;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public sealed class ServerLicenseEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IServerDebugInfoService _serverDebugInfoService;
        private readonly IAgentsOrchestrator _agentsOrchestrator;
        private readonly IDynamicUserLicensesService _dynamicUserLicensesService;
        private readonly IDynamicConsumerSpacesLicensesService _dynamicConsumerSpacesLicensesService;
        private readonly ILicenseNotificationService _licenseNotificationService;

        public ServerLicenseEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, 
            IEventBusService eventBus, IServerDebugInfoService serverDebugInfoService, IAgentsOrchestrator agentsOrchestrator, IDynamicUserLicensesService dynamicUserLicensesService, 
            IDynamicConsumerSpacesLicensesService dynamicConsumerSpacesLicensesService, ILicenseNotificationService licenseNotificationService) : base(queue, directLogger, eventBus)
        {
            _serverDebugInfoService = serverDebugInfoService;
            _agentsOrchestrator = agentsOrchestrator;
            _dynamicUserLicensesService = dynamicUserLicensesService;
            _dynamicConsumerSpacesLicensesService = dynamicConsumerSpacesLicensesService;
            _licenseNotificationService = licenseNotificationService;
        }
        
        public override async Task HandleAsync(EventBase message)
        {
            if (message is ServerLicenseInitializedEvent serverLicenseInitializedEvent) {
                // Details come from the cached license key carried by the event, not from a fresh
                // evaluation.
                var serverLicenseInitializedDetails = LicenseDetailsBuilder.BuildLicenseFileDetails(serverLicenseInitializedEvent.CachedLicenseKey);

                // Initialization is sequential, not concurrent; a failure here skips the
                // consumer-spaces init and the notification. ConfigureAwait(false) lets the
                // continuation run without the captured context.
                await _dynamicUserLicensesService.InitAsync(serverLicenseInitializedDetails).ConfigureAwait(false);
                await _dynamicConsumerSpacesLicensesService.InitAsync(serverLicenseInitializedDetails).ConfigureAwait(false);
                
                // Listeners are notified only after both services have been initialized with the
                // new details.
                _licenseNotificationService.OnLicenseChange(serverLicenseInitializedDetails);
            }
            else if (message is ServerLicenseReEvaluatedEvent serverLicenseReEvaluatedEvent) {
                // Details are built even when the license did not change, because the
                // reinitialization below always needs them.
                var serverLicenseChangedDetails = LicenseDetailsBuilder.BuildLicenseFileDetails(serverLicenseReEvaluatedEvent.EvaluatedLicense.LicenseKey);
                
                // A re-evaluation that leaves the license unchanged skips logging, agent reinstall
                // and notification.
                if (serverLicenseReEvaluatedEvent.Reason.IsLicenseChanged)
                {
                    _serverDebugInfoService.LogLicenseChanged();

                    _agentsOrchestrator.ReinstallLicenses(); // обновим и на удаленных агентах

                    // Unlike the initialization path, the notification here comes before the two
                    // services are reinitialized.
                    _licenseNotificationService.OnLicenseChange(serverLicenseChangedDetails);
                }
                
                // Runs on every re-evaluation, whether or not the license changed.
                await _dynamicUserLicensesService.InitAsync(serverLicenseChangedDetails).ConfigureAwait(false);
                await _dynamicConsumerSpacesLicensesService.InitAsync(serverLicenseChangedDetails).ConfigureAwait(false);
            }
        }
        
        public override Type[] KnownMessageTypes
        {
            get
            {
                return new Type[]
                {
                    typeof(ServerLicenseInitializedEvent),
                    typeof(ServerLicenseReEvaluatedEvent),
                };
            }
        }
    }
}
