/*
 * Tracks computing agents by instance Guid: starting agents, adding debug agents, listing,
 * stopping all, pushing licenses and outgoing SSL settings, starting metric collection and marking
 * agents for removal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IAgentsOrchestrator
{
    public IComputingAgent StartAgent(ComputingAgentContext configuration);
    /// <summary>
    /// TryFindAgent hands back the agent bare, while TryAcquireAgentLease wraps it in an
    /// ILongLease; both use the Try pattern with an out value.
    /// </summary>
    public bool TryFindAgent(Guid agentInstanceId, out IComputingAgent computingAgentBridge);
    public bool TryAcquireAgentLease(Guid agentInstanceId, out ILongLease<IComputingAgent> computingAgentBridge);
    public IComputingAgent AddDebugAgent(ComputingAgentContext configuration);
    public List<IComputingAgent> GetAll();
    Task StopAllAgents();
    void ReinstallLicenses();
    void PropagateOutgoingSslSettings(OutgoingSslSettings outgoingSslSettings);
    void StartCollectMetrics();

    void MarkForRemoval(IComputingAgent computingAgentBridge);
}
