using System;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy
{
    /// <summary>
    /// Base class for service proxy wrappers.
    /// Provides lifecycle management for service clients.
    /// </summary>
    public abstract class ProxyClientBase<T> : IDisposable where T : class
    {
        /// <summary>
        /// Gets the underlying service client.
        /// </summary>
        public abstract T GetChannel();

        /// <summary>
        /// Disposes the service client resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Base implementation does nothing.
        }
    }
}
