/*
 * An empty, instantiable base class that declares no members or state.
 */
namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public  class AgentStartingContextBase
{
}
