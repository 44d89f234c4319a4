using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// Finds the computing agent (worker) that runs a space's work: the one of the space's run-as
    /// account, or the default one.
    /// </summary>
    public interface IComputingAgentResolvingService
    {
        /// <summary>The file system of the default (in-process) agent.</summary>
        IAgentFileSystem GetInProcAgentFileSystem();

        /// <summary>Leases the space's agent for a long piece of work; throws when the space has none.</summary>
        ILongLease<IComputingAgent> AcquireAgentLease(IServerSpace serverSpace);

        /// <summary>The space's agent; throws when the space has none.</summary>
        IComputingAgent ResolveAgent(IServerSpace serverSpace);

        IComputingAgent ResolveDefaultAgent();
    }
}
