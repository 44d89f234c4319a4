/*
 * Finds the computing agent for a server space through the run-as accounts manager, keyed by the
 * space's RunAsAccountRef, or returns the manager's default agent. Lookups that find nothing throw
 * a plain Exception naming the space rather than returning null.
 */
using System;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.ComputingAgents.LeaseManager;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputingAgents;

public class ComputingAgentResolvingService : IComputingAgentResolvingService
{
    private readonly IRunAsAccountsManager runAsAccountsManager;
        
    public ComputingAgentResolvingService(IRunAsAccountsManager runAccountsManager)
    {
        runAsAccountsManager = runAccountsManager;
    }

    /// <summary>
    /// File system of the same default agent that ResolveDefaultAgent returns.
    /// </summary>
    public IAgentFileSystem GetInProcAgentFileSystem()
    {
        return runAsAccountsManager.GetDefaultAgent().FileSystem;
    }

    public ILongLease<IComputingAgent> AcquireAgentLease(IServerSpace serverSpace)
    {
        // Leased variant of ResolveAgent: the same account reference is used, but the caller
        // receives an ILongLease wrapping the agent.
        if (runAsAccountsManager.TryAcquireComputingAgentLease(serverSpace.SpaceSecurity.RunAsAccountRef, out var computingAgentLease))
        {
            return computingAgentLease;
        }

        throw new Exception($"Worker for space '{serverSpace.Name}' not found");
    }
        
    public IComputingAgent ResolveAgent(IServerSpace serverSpace)
    {
        // Returns the bare agent without acquiring any lease.
        if (runAsAccountsManager.TryGetComputingAgent(serverSpace.SpaceSecurity.RunAsAccountRef, out var computingAgent))
        {
            return computingAgent;
        }

        throw new Exception($"Worker for space '{serverSpace.Name}' not found");
    }

    public IComputingAgent ResolveDefaultAgent()
    {
        return runAsAccountsManager.GetDefaultAgent();
    }
}
