/*
 * Manages the per-space web automation feature on top of the generic space feature orchestrator.
 * For a space with the feature enabled, it builds the feature model as follows: it checks the
 * stored web automation configuration, fetches the linked web space from the gateway, marks that
 * web space's in-progress task executions as failed, and then starts the web tasks service
 * followed by the task executions service built on it. Each failed check throws its own exception
 * type and stops creation before any service is made. Licensing sets no limit, and state changes
 * are wrapped in web-automation-specific single or multi events.
 */
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Authorization;
using Morph.CSContracts.Jobs;
using Morph.CSContracts.Security.AccessControl;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.EventBussEvents.Spaces;
using Morph.Server.BusinessLogic.Model.Jobs;
using Morph.Server.BusinessLogic.Services.SpaceTasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Authorization.Parts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Authorization;
using Morph.Server.FSLogic.Models.Jobs;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Repository;
using Morph.Server.FSLogic.Storage.Sqlite;
using Morph.Server.FSLogic.WebHooks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Morph.Server.FSLogic.WebHooks.WebTasks;
using Rebex;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.BusinessLogic.Services
{
    public sealed class SpaceWebAutomationServicesOrchestrator
        : BaseSpaceFeatureOrchestrator<WebAutomationFeatureConfiguration, IWebAutomationServicesFeatureModule,
            IWebAutomationFeature>, ISpaceWebAutomationServicesOrchestrator
    {
        private readonly ISpacesService _spacesService;
        private readonly IWebAutomationConfigurationRetriever _webAutomationConfigurationRetriever;
        private readonly IWebSpaceSyncClient _webSpaceSyncClient;
        private readonly IWebTaskExecutionSyncClient _webTaskExecutionSyncClient;
        private readonly IWebTasksServiceFactory _webTasksServiceFactory;
        private readonly IWebTaskExecutionsServiceFactory _webTaskExecutionsServiceFactory;

        public SpaceWebAutomationServicesOrchestrator(
            ISpacesService spacesService,
            IWebAutomationConfigurationRetriever webAutomationConfigurationRetriever,
            IWebSpaceSyncClient webSpaceSyncClient,
            IWebTaskExecutionSyncClient webTaskExecutionSyncClient,
            IWebTasksServiceFactory webTasksServiceFactory,
            IWebTaskExecutionsServiceFactory webTaskExecutionsServiceFactory,
            IEventBusPipe<SpaceWebAutomationServicesOrchestrator> pipe) : base(spacesService, pipe, SpaceFeatureType.WebAutomation)
        {
            _spacesService = spacesService;
            _webAutomationConfigurationRetriever = webAutomationConfigurationRetriever;
            _webSpaceSyncClient = webSpaceSyncClient;
            _webTaskExecutionSyncClient = webTaskExecutionSyncClient;
            _webTasksServiceFactory = webTasksServiceFactory;
            _webTaskExecutionsServiceFactory = webTaskExecutionsServiceFactory;
        }

        /// <summary>
        /// Provides the module that stands for a space while its feature is still being created, in
        /// the Initializing state and keyed by the space name.
        /// </summary>
        protected override IWebAutomationServicesFeatureModule newFeatureModule_Initialized(IServerSpace space)
        {
            return new GatewayCloudServicesFeatureModule(space.Name, SpaceFeatureState<IWebAutomationFeature>.Initializing);
        }

        /// <summary>
        /// The feature counts as enabled only through the WebAutomation flag in the space's feature
        /// settings.
        /// </summary>
        protected override bool IsFeatureEnabled(ServerSpaceFeatures valueSpaceFeatures)
        {
            return valueSpaceFeatures.WebAutomation.IsEnabled;
        }

        protected override async Task<IWebAutomationFeature> CreateAndInitializeFeatureModelAsync(IServerSpace serverSpace)
        {

            // Every call in this method passes CancellationToken.None, so once creation has
            // started it runs to completion or to an exception.
            var webAutomationConfiguration = _webAutomationConfigurationRetriever.RetrieveEnvironment(serverSpace, CancellationToken.None);

            // The checks run in this order: linked web space present, signature valid, gateway
            // configured. They also guard the .Value reads of GatewayWebSpaceFqn and
            // WebSpaceEntity further down.
            if (!webAutomationConfiguration.IsWebSpaceConfigured || OptionExt.IsNone(webAutomationConfiguration.GatewayWebSpaceFqn))
            {
                throw new NoLinkedWebSpaceConfigurationException("This space has no linked web space on the gateway.", null);
            }

            // A configuration whose stored web space entity fails its signature check is rejected
            // before any call to the gateway.
            if (!webAutomationConfiguration.WebSpaceEntity.Value.isSignatureValid)
            {
                throw new ConfigurationTamperedException("This web space configuration has wrong signature.");
            }

            if (!webAutomationConfiguration.IsGatewayConfigured)
            {
                throw new GatewayUnreachableException("Can't connect to TordaNix Gateway", null);
            }

            // On success, the Match builds the active link from the local space name, the tenant,
            // the stored web space entity and the web space returned by the gateway. On error, it
            // always throws, so webSpaceActiveLink is set only when the gateway lookup succeeded.
            var webSpaceActiveLink = (await _webSpaceSyncClient
                .GetWebSpaceAsync(webAutomationConfiguration.GatewayWebSpaceFqn.Value, CancellationToken.None).ConfigureAwait(false))
                .Match(
                    (webspace) =>
                    {
                        var tenant = webAutomationConfiguration.TenantId.Value;

                        return new WebSpaceActiveLink(serverSpace.Name, tenant, webAutomationConfiguration.WebSpaceEntity.Value, webspace);
                    },
                    r =>
                    {
                        switch (r)
                        {
                            // A NotFound result means the gateway answered but no longer has the
                            // linked web space. Any other error is reported as unreachable, with
                            // the error's message appended.
                            case GatewayWebSyncError.NotFound notFound:
                                throw new LinkedWebSpaceIsMissingException("Linked web space is missing on the Gateway", null);
                            default:
                                throw new GatewayUnreachableException($"Can't connect to TordaNix Gateway. {r.AsMessage()}", null);
                        }

                    });

            // Executions that the gateway still lists as in progress for this web space are failed
            // before the services below are started.
            await _webTaskExecutionSyncClient.FailAllInProgressAsync(webSpaceActiveLink.GatewayWebSpace.gatewayWebSpaceFqn, CancellationToken.None);

            // The order matters: the tasks service must finish InitAsync before the executions
            // service is created from it and initialized.
            var webTasksService = _webTasksServiceFactory.CreateNew(webSpaceActiveLink);
            
            await webTasksService.InitAsync(CancellationToken.None);
            
            var webTaskExecutionsService = _webTaskExecutionsServiceFactory
               .CreateNew(webTasksService);

            await webTaskExecutionsService.InitAsync(CancellationToken.None);

            // The container holds the active link, both initialized services and the spaces
            // service, all under the space name.
            return new WebAutomationFeatureServicesContainer(
                serverSpace.Name,
                webSpaceActiveLink,
                webTasksService,
                webTaskExecutionsService,
                _spacesService);
        }

        /// <summary>
        /// Web automation has no license limit: no license errors are reported, and the maximum
        /// count of licensed spaces is int.MaxValue.
        /// </summary>
        protected override string[] GetLicenseErrors(int licensedCount, int requestedCount)
        {
            return Array.Empty<string>();
        }

        protected override int GetMaxLicensedSpacesCount()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Wraps a batch of state changes in one multi-state event. A null array is rejected.
        /// </summary>
        protected override EventBase CreateChangedMultiEvent(SpaceFeatureStateChangedData<IWebAutomationFeature>[] change)
        {
            if (change == null)
                throw new ArgumentNullException(nameof(change));

            return new WebAutomationSpaceFeatureMultiStateChanged(change);
        }

        /// <summary>
        /// Wraps one state change in a single-state event. A null change is rejected.
        /// </summary>
        protected override EventBase CreateChangedSingleEvent(SpaceFeatureStateChangedData<IWebAutomationFeature> change)
        {
            if (change == null)
                throw new ArgumentNullException(nameof(change));

            return new WebAutomationSpaceFeatureStateChanged(change);
        }
    }
}
