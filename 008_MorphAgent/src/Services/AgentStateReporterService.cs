/*
 * Tells the dispatcher which lifecycle stage this agent has reached. Each method takes the
 * dispatcher client from the pool and sends ReportAgentStage with the configured agent instance id
 * and a stage message, inside the inherited UnMapResultAsync.
 */
using System;
using System.Threading.Tasks;
using Morph.Agent.Interfaces;
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Microsoft.Extensions.Options;

namespace Morph.Agent.Services
{
    internal class AgentStateReporterService : RemoteAgentInteractionBase, IAgentStateReportingService
    {
        /// <summary>
        /// The options object is kept rather than its value, so AgentInstanceId is read through
        /// Value on each report.
        /// </summary>
        private readonly IOptions<AgentStartupParameters> agentStartupParameters;
        private readonly IAgentDispatherRPCClientsPool agentDispatherRPCClientsPool;

        public AgentStateReporterService(
            IOptions<AgentStartupParameters> agentStartupParameters,
            IAgentDispatherRPCClientsPool agentDispatherRPCClientsPool)
        {
            this.agentStartupParameters = agentStartupParameters;
            this.agentDispatherRPCClientsPool = agentDispatherRPCClientsPool;
        }

        public async Task ReportReadyToInitialize()
        {
            await UnMapResultAsync(async () => 
            {
                // Get returns the pooled channel, or a freshly opened one if the previous client
                // faulted or closed, so a report may open a new pipe connection.
                await agentDispatherRPCClientsPool.Get<IAgentDispatcherRPCController>()
                    .ReportAgentStage(agentStartupParameters.Value.AgentInstanceId,
                    new AgentStageReportMessageDto.ReadyToInitialize());
            }
            );
        }

        public async Task ReportShuttingDown()
        {
            await UnMapResultAsync(async () =>
            {
                await agentDispatherRPCClientsPool.Get<IAgentDispatcherRPCController>()
                    .ReportAgentStage(agentStartupParameters.Value.AgentInstanceId, new AgentStageReportMessageDto.ShuttingDown());
            }
            );
        }
    }
}
