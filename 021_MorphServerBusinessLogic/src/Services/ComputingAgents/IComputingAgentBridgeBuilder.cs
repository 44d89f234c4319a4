/*
 * A builder that reports through CanBuild whether it handles a context, and builds agents from
 * contexts.
 */
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface IComputingAgentBridgeBuilder
{
    IComputingAgent Build(ComputingAgentContext configuration);

    bool CanBuild(ComputingAgentContext t);
}
