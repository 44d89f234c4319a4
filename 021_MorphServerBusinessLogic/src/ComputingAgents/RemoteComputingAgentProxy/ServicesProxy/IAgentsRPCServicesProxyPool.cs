using System;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;

public interface IAgentsRPCServicesProxyPool : IDisposable
{
    /// <summary>
    /// Must be called after creating the pool. The worker instance id is required for bootstrap authentication.
    /// </summary>
    void Init (Guid instanceGuid);

    /// <summary>
    /// Returns a proxy of the requested service type; T must be a reference type.
    /// </summary>
    T Get<T>() where T : class;

    /// <summary>
    /// Holds the id given to Init.
    /// </summary>
    Guid AgentInstanceId { get; }

    /// <summary>
    /// Session token (hex) for P/Invoke calls. Set after bootstrap authentication.
    /// </summary>
    string SessionTokenHex { get; }
}
