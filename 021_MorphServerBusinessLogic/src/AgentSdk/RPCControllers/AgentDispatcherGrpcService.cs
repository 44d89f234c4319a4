/*
 * Handles calls from agents into the server dispatcher: stage reports, resolving a server-space
 * file to a local path, and dismissing an input dataset ticket. Stage reports are checked against
 * the orchestrator's known agents, mapped from the wire enum to AgentReportedStage values and
 * queued on the orchestrator mailbox instead of being handled inline. File resolution and ticket
 * dismissal convert the request and forward it to IServerSpaceFileResolver and
 * IWebConsoleDatasetExchangeStore.
 */
using Morph.AgentContracts.Grpc.Context;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCModels;
using Morph.AgentContracts.RPCModels.Configuration;
using Morph.AgentContracts.RPCModels.DatasetExchange;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.DatasetExchange;
using ProtoBuf.Grpc;

namespace Morph.Server.BusinessLogic.AgentSdk.RPCControllers;

public class GrpcServiceBase { }

public class AgentDispatcherGrpcService : GrpcServiceBase, IAgentDispatcherRPCController
{
    private readonly IAgentsOrchestratorMailBox _agentsOrchestratorMailBox;
    private readonly IServerSpaceFileResolver _serverSpaceFileResolver;
    private readonly IAgentsOrchestrator _agentsOrchestrator;
    private readonly IWebConsoleDatasetExchangeStore _webConsoleDatasetExchangeStore;

    public AgentDispatcherGrpcService(
        IAgentsOrchestratorMailBox agentsOrchestratorMailBox,
        IServerSpaceFileResolver serverSpaceFileResolver,
        IAgentsOrchestrator agentsOrchestrator,
        IWebConsoleDatasetExchangeStore webConsoleDatasetExchangeStore)
    {
        _agentsOrchestratorMailBox = agentsOrchestratorMailBox;
        _serverSpaceFileResolver = serverSpaceFileResolver;
        _agentsOrchestrator = agentsOrchestrator;
        _webConsoleDatasetExchangeStore = webConsoleDatasetExchangeStore;
    }

    public async Task ReportAgentStage(ReportAgentStageRequest reportAgentStageRequest, CallContext context = default)
    {
        // The agent id is read from the call's agent context rather than from the request body.
        var agentId = AgentContextAccessor.GetRequiredAgentId();

        // An id the orchestrator does not know is rejected with a plain Exception before anything
        // is queued.
        if (!_agentsOrchestrator.TryFindAgent(agentId, out _)) throw new Exception("Host doesn't recognize this agent");

        AgentReportedStage? agentReportedStage = null;

        // Only the three listed messages map to a stage; any other value leaves agentReportedStage
        // null, and the event below is still queued with that null.
        switch (reportAgentStageRequest.Message)
        {
            case AgentStageReportMessageDto.ReadyToInitialize:
                agentReportedStage = new AgentReportedStage.ReadyToInitialize();
                break;
            case AgentStageReportMessageDto.ShuttingDown:
                agentReportedStage = new AgentReportedStage.ShuttingDown();
                break;
            case AgentStageReportMessageDto.WaitingToComplection:
                agentReportedStage = new AgentReportedStage.WaitingToComplection();
                break;
        }

        // This method returns once EnqueueAsync completes, and handling of the event is left to
        // whatever consumes the mailbox.
        await _agentsOrchestratorMailBox.EnqueueAsync(new AgentStageReportEvent(agentId, agentReportedStage))
            .ConfigureAwait(false);
    }

    public async Task<ResolveServerFileResponse> ResolveServerFile(ResolveServerFileRequest request, CallContext context = default)
    {
        // ToModel splits the payload into four values, dsContext, spaceName, fileName and sfam,
        // which are passed to the resolver in that order.
        var (dsContext, spaceName, fileName, sfam) = ResolveServerFileAsLocalFileRequestDtoBuilder.ToModel(request.Payload);
        var localFileLocation = await _serverSpaceFileResolver.ResolveServerFileAsLocalFile(dsContext, spaceName, fileName, sfam)
            .ConfigureAwait(false);

        // The resolver's result is returned unchanged as FilePath.
        return new ResolveServerFileResponse {  FilePath = localFileLocation};
    }

    public async Task DismissInputDatasetTicket(DismissInputDatasetTicketRequestDto request, CallContext context = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null request throws, but a blank space name or ticket counts as nothing to dismiss and
        // returns without calling the store.
        if (string.IsNullOrWhiteSpace(request.SpaceName) || string.IsNullOrWhiteSpace(request.Ticket))
            return;

        await _webConsoleDatasetExchangeStore.DismissAsync(request.Ticket, request.SpaceName)
            .ConfigureAwait(false);
    }
}
