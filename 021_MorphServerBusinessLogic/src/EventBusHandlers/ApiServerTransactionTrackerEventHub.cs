/*
 * Keeps the API transaction registry in step with server events. Each custom API transaction is
 * registered as it occurs. Stored data is removed when a custom API or OData endpoint is deleted,
 * when a space is deleted, or when an environment change drops endpoints. An environment change
 * also mass-purges failed or successful request samples when recording of that kind has just been
 * switched off. Every branch calls the registry synchronously, and HandleAsync returns an already
 * completed task.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    using Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;
    using Morph.Server.FSLogic.EventBusHandlers;
    using Morph.Server.FSLogic.Events;
    using Morph.Server.FSLogic.Events.AwaitableEvents;
    using Morph.Server.FSLogic.Events.DataETLEvents;
    using Morph.Server.FSLogic.Events.UserEvents;
    using Morph.Server.FSLogic.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class ApiServerTransactionTrackerEventHub : QueuedSingleEventHandlerBase<EventBase>
    {
        /// <summary>
        /// Registry that every branch writes to; this hub only forwards new transactions and
        /// removal requests to it.
        /// </summary>
        private readonly IApiTransactionRegistryService _apiTransactionRegistryService;

        public ApiServerTransactionTrackerEventHub(
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IApiTransactionRegistryService apiTransactionRegistryService)
           : base(queue, directLogger, eventBus)
        {
            this._apiTransactionRegistryService = apiTransactionRegistryService;
        }

        #region Overrides of IEventBusHandler<EventBase>

        public override Task HandleAsync(EventBase message)
        {
            // Events of any type not matched below fall through the switch and are ignored.
            switch (message)
            {
                case CustomApiServerTransactionOccuredEvent transactionOccuredEvent:
                    _apiTransactionRegistryService.RegisterEndpointTransaction(transactionOccuredEvent.ApiTransaction);

                    break;

                // Endpoint and OData deletions are handled alike: the registry data kept for that
                // endpoint id within the module is removed.
                case CustomApiServerEndpointDeleted customApiServerEndpointDeleted:
                    _apiTransactionRegistryService.RemoveData(
                        customApiServerEndpointDeleted.ApiServerModule,
                        customApiServerEndpointDeleted.Endpoint.EndpointId);

                    break;

                case ODataEndpointDeleted oDataEndpointDeleted:
                    _apiTransactionRegistryService.RemoveData(
                        oDataEndpointDeleted.ApiServerModule,
                        oDataEndpointDeleted.Endpoint.EndpointId);

                    break;

                case CustomApiServerEnvironmentChangedEvent customApiServerEnvironmentChangedEvent:
                    var currentReqSamples = customApiServerEnvironmentChangedEvent.ApiServerModule.Environment.Settings.RequestSamples;
                    var prevEnvironmentSettings = customApiServerEnvironmentChangedEvent.PrevEnvironmentSettings;

                    // True when failed samples are still recorded or the failed-recording flag did
                    // not change, so FAILED samples are purged only when the flag went from on to
                    // off. Example: previous true and current false give false || false, and the
                    // purge below runs; previous false and current false give true, and nothing is
                    // purged.
                    var successPurge = currentReqSamples.IsFailedRegistered
                                       || prevEnvironmentSettings.RequestSamples.IsFailedRegistered == currentReqSamples.IsFailedRegistered;

                    // Mirror of the check above for successful samples: SUCCESSFULL samples are
                    // purged only when IsSucceedRegistered went from true to false.
                    var failedPurge = currentReqSamples.IsSucceedRegistered
                                       || prevEnvironmentSettings.RequestSamples.IsSucceedRegistered == currentReqSamples.IsSucceedRegistered;

                    if (!successPurge)
                    {
                        this._apiTransactionRegistryService.MassPurgeRequestSamples(
                            customApiServerEnvironmentChangedEvent.ApiServerModule,
                            Server.FSLogic.Models.CustomApiServer.ApiTransactions.ApiTransactionResultType.FAILED);
                    }

                    if (!failedPurge)
                    {
                        this._apiTransactionRegistryService.MassPurgeRequestSamples(
                            customApiServerEnvironmentChangedEvent.ApiServerModule,
                            Server.FSLogic.Models.CustomApiServer.ApiTransactions.ApiTransactionResultType.SUCCESSFULL);
                    }

                    // The set difference of endpoint ids before and after the change leaves the
                    // ids that were removed. Example: previous {A, B, C} and current {B, C} leave
                    // {A}, whose data is then removed; newly added endpoints are never touched.
                    var prevEndpoints = new HashSet<Server.FSLogic.Models.ApiEndpointId>(customApiServerEnvironmentChangedEvent.PrevEndpoints.Items.Select(x => x.Definition.EndpointId));
                    var currEndpoints = customApiServerEnvironmentChangedEvent.ApiServerModule.Endpoints.Items.Select(x => x.Definition.EndpointId).ToArray();
                    prevEndpoints.ExceptWith(currEndpoints);

                    foreach (var deletedEndpointId in prevEndpoints)
                    {
                        _apiTransactionRegistryService.RemoveData(customApiServerEnvironmentChangedEvent.ApiServerModule, deletedEndpointId);
                    }

                    var casm = customApiServerEnvironmentChangedEvent.ApiServerModule;
                    // The same difference for OData endpoint ids, whose data is removed through
                    // the RemoveData overload that takes an ODataEndpointId.
                    var prevODataEndpoints = new HashSet<Server.FSLogic.Models.ODataEndpointId>(customApiServerEnvironmentChangedEvent.PrevODataEndpoints.Items.Select(x => x.EndpointId));
                    prevODataEndpoints.ExceptWith(casm.ODataEndpoints.Items.Select(x => x.EndpointId));

                    foreach (var deletedEndpointId in prevODataEndpoints)
                    {
                        _apiTransactionRegistryService.RemoveData(casm, deletedEndpointId);
                    }

                    break;

                case SpaceDeletedEvent spaceDeletedEvent:
                    // Deleting a space clears all registry data kept under its name.
                    _apiTransactionRegistryService.RemoveSpaceData(spaceDeletedEvent.SpaceName);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Lists the same five event types the switch handles; the array is created once per
        /// instance.
        /// </summary>
        public override Type[] KnownMessageTypes { get; } =
        {
            typeof(CustomApiServerTransactionOccuredEvent),
            typeof(CustomApiServerEndpointDeleted),
            typeof(ODataEndpointDeleted),
            typeof(CustomApiServerEnvironmentChangedEvent),
            typeof(SpaceDeletedEvent)
        };

        #endregion Overrides of IEventBusHandler<EventBase>
    }
}
