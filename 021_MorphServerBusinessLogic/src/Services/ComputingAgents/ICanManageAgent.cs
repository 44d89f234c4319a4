/*
 * Exposes an agent's management commands through a single read-only property.
 */
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public interface ICanManageAgent
{
    IAgentManagement AgentManagement { get; }
}
