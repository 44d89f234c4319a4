/*
 * Tracks start-up of the server's core services and marks the global server status as Started once
 * all of them have reported in. Each incoming message is pushed into an EventMultiplexer built
 * with four service-core-started event types. AllEventsReceivedHandler is the callback registered
 * with the multiplexer, and it sets the status. The types the hub declares match the types the
 * multiplexer was built with.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public class ServerServicesCoreEventMultiplexerHub : QueuedSingleEventHandlerBase<EventBase>
    {
        private readonly IGlobalServerStatusService _globalServerStatusService;

        /// <summary>
        /// Assigned only in the constructor; it holds the state of which start events have already
        /// arrived, so it lives as long as the hub.
        /// </summary>
        private EventMultiplexer _eventMultiplexer;

        public override async Task HandleAsync(EventBase message)
        {
            // CancellationToken.None is passed, so pushing an event cannot be cancelled from this
            // handler.
            await _eventMultiplexer.PushEventAsync(message, CancellationToken.None).ConfigureAwait(false);
        }
        

        public ServerServicesCoreEventMultiplexerHub(
            IMailboxQueue<EventBase> queue, 
            IServerLogger directLogger,
            IGlobalServerStatusService globalServerStatusService,
            IEventBusService eventBus
        )
        : base(queue, directLogger, eventBus)
        {
            _globalServerStatusService = globalServerStatusService;

            // These are the same four types that KnownMessageTypes returns; adding a core service
            // to the start-up check means updating both lists.
            _eventMultiplexer = new EventMultiplexer(new[]
            {
                typeof(ApiServerServiceCoreStartedEvent),
                typeof(TasksServiceCoreStartedEvent),
                typeof(DataCatalogServiceCoreStartedEvent),
                typeof(WebAutomationServiceCoreStartedEvent),
            }, allEventsReceivedHandler: AllEventsReceivedHandler);
        }

        /// <summary>
        /// Ignores both arguments and only advances the global status to Started.
        /// </summary>
        private Task AllEventsReceivedHandler(EventMultiplexer eventMultiplexer, CancellationToken cancellationToken)
        {
            _globalServerStatusService.SetStep(GlobalServerStatus.Started);
            
            return Task.CompletedTask;
        }

        public override Type[] KnownMessageTypes
        {
            get
            {
                return new Type[]
                {
                    typeof(ApiServerServiceCoreStartedEvent),
                    typeof(TasksServiceCoreStartedEvent),
                    typeof(DataCatalogServiceCoreStartedEvent),
                    typeof(WebAutomationServiceCoreStartedEvent),
                };
            }
        }
    }
}
