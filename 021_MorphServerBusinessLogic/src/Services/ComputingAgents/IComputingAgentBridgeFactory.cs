/*
 * Creates a computing agent from a ComputingAgentContext in one synchronous call.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IComputingAgentBridgeFactory
{
    public IComputingAgent CreateAgent(ComputingAgentContext configuration);
}
