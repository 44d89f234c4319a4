/*
 * Reacts to the server-started event by starting the scheduler and then beginning metrics
 * collection on the agents orchestrator. The handler logs before and after the scheduler starts.
 * It also implements IStopOnServerShutdown, which marks it as taking part in server shutdown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.EventBusHandlers
{
    public class ServerStartedEventHandler : QueuedSingleEventHandlerBase<ServerStartedEvent>, IStopOnServerShutdown
    {
        private readonly IAgentsOrchestrator _agentsOrchestrator;

        /// <summary>
        /// Used to resolve SchedulerManager when the event is handled rather than at construction.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public ServerStartedEventHandler(
            IMailboxQueue<ServerStartedEvent> queue,
            IServerLogger directLogger,
            IEventBusService eventBus,
            IAgentsOrchestrator agentsOrchestrator,
            IServiceProvider serviceProvider
        )
            : base(queue, directLogger, eventBus)
        {
            _agentsOrchestrator = agentsOrchestrator;
            _serviceProvider = serviceProvider;
        }
        
        public override Task HandleAsync(ServerStartedEvent message)
        {
            // Steps run in a fixed order: the scheduler starts, "Server started" is logged, then
            // metrics collection begins.
            Pipe.LogInfo("Scheduler starting");

            // GetRequiredService throws InvalidOperationException when SchedulerManager is not
            // registered, which also skips the later log and metrics start.
            _serviceProvider.GetRequiredService<SchedulerManager>().Start();

            Pipe.LogInfo("Server started");

            // Reached only after the scheduler's Start returns without throwing.
            _agentsOrchestrator.StartCollectMetrics(); 

            return Task.CompletedTask;
        }
    }
}
