/*
 * Keeps a server-wide view of agent memory usage by feeding agent metrics, run-as account changes
 * and space changes into a memory usage service. While startup is under way, incoming events go
 * into an EventMultiplexer instead of being handled directly. When the multiplexer's callback
 * runs, it replays one event of each startup type in a fixed order: spaces first, then run-as
 * accounts, then metrics. After startup, every known event is handled as soon as it arrives. Each
 * metrics refresh is published again on the bus as a RAMUsageUpdatedEvent.
 */
using Morph.Server.BusinessLogic.EventBusEvents.Agents;
using Morph.Server.BusinessLogic.EventBusEvents.SelfCheck;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Services;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    /// <summary>
    /// A service not relevant for the satellite product. At startup, it collects data from agents to build a global view of memory usage. 
    /// This service is used to limit the worload of agents.
    /// </summary>
    public sealed class AgentsMemoryUsageEventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
    {
        private readonly IEventBusService _eventBus;
        private readonly IAgentsMemoryUsageService _agentsMemoryUsageService;

        /// <summary>
        /// Holds startup events until the callback passed at construction runs. Its IsActive flag
        /// decides whether HandleAsync buffers an event or handles it at once.
        /// </summary>
        private EventMultiplexer _startupEventMultiplexer;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="queue">Mailbox queue.</param>
        /// <param name="directLogger">Direct logger.</param>
        /// <param name="eventBus">Event bus service.</param>
        /// <param name="agentsMemoryUsageService">Agents memory usage service.</param>
        public AgentsMemoryUsageEventHub(
            IMailboxQueue<EventBase> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IAgentsMemoryUsageService agentsMemoryUsageService) :
            base(
                queue: queue,
                directLogger: directLogger,
                eventBus: eventBus)
        {
            _eventBus = eventBus;
            _agentsMemoryUsageService = agentsMemoryUsageService;

            // These three types are the startup inputs. AllStartupEventsReceivedHandler is the
            // callback the multiplexer invokes.
            _startupEventMultiplexer = new EventMultiplexer(
                new[]
                {
                    typeof(AgentsMetricsUpdatedEvent),
                    typeof(RunAsAccountCollectionChangedEvent),
                    typeof(ServerCoreServicesStartedEvent)
                },
                AllStartupEventsReceivedHandler);
        }

        /// <summary>
        /// The events are replayed in a fixed order, whatever order they arrived in. Spaces are
        /// refreshed first, the newest run-as account set is applied second, and the newest agent
        /// metrics come last, so the usage figure is computed against spaces and accounts that are
        /// already loaded.
        /// </summary>
        private Task AllStartupEventsReceivedHandler(EventMultiplexer eventMultiplexer, CancellationToken arg2)
        {
            // Only the first core-started event is needed, because that event only triggers a
            // space refresh. If none was recorded, ProcessMessage gets null, which matches no
            // case, and nothing happens.
            this.ProcessMessage(
                eventMultiplexer.GetFirstReceivedMessage<ServerCoreServicesStartedEvent>());

            // The last event is used, because only the most recent account set is current; earlier
            // ones are superseded.
            this.ProcessMessage(
                eventMultiplexer.GetLastReceivedMessage<RunAsAccountCollectionChangedEvent>());

            this.ProcessMessage(
                eventMultiplexer.GetLastReceivedMessage<AgentsMetricsUpdatedEvent>());

            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override async Task HandleAsync(EventBase message)
        {
            // Space events that arrive while the multiplexer is active are pushed into it as well,
            // not processed here. The startup replay only covers the three types passed to the
            // multiplexer.
            if (_startupEventMultiplexer.IsActive)
            {
                await _startupEventMultiplexer.PushEventAsync(message, CancellationToken.None)
                    .ConfigureAwait(false);
            }
            else
            {
                // After startup, every event takes this direct path. Space events then trigger a
                // full space refresh each time.
                this.ProcessMessage(message);
            }
        }

        private void ProcessMessage(EventBase message)
        {
            switch (message)
            {
                case AgentsMetricsUpdatedEvent agentConnectedEvent:
                    var newUsage = _agentsMemoryUsageService
                        .Refresh(agentConnectedEvent.AgentMetrics);

                    // Each metrics refresh is re-published with the newly computed usage, so other
                    // handlers get it through the bus rather than by querying the service.
                    _eventBus.EnqueueEvent(new RAMUsageUpdatedEvent(newUsage));
                    break;

                case RunAsAccountCollectionChangedEvent runAsAccountCollectionChangedEvent:
                    _agentsMemoryUsageService
                        .UpdateRunAsAccounts(runAsAccountCollectionChangedEvent.ActiveLinkedAgents);
                    break;

                // All of these events lead to the same full RefreshSpaces call, whether one space
                // changed or all of them were reloaded.
                case ServerCoreServicesStartedEvent:
                case SpaceCreatedEvent:
                case SpaceConfigurationChangedEvent:
                case SpacesRealoadedEvent:
                case SpaceFinalizationEvent:
                    _agentsMemoryUsageService.RefreshSpaces();
                    break;

                // Any other type, including null, is ignored.
                default:
                    return;
            }
        }

        /// <inheritdoc/>
        public override System.Type[] KnownMessageTypes =>
            new[]
            {
                typeof(AgentsMetricsUpdatedEvent),
                typeof(RunAsAccountCollectionChangedEvent),
                typeof(SpaceCreatedEvent),
                typeof(SpaceFinalizationEvent),
                typeof(SpaceConfigurationChangedEvent),
                typeof(SpacesRealoadedEvent),
                typeof(ServerCoreServicesStartedEvent)
            };
    }
}
