/*
 * Builds WCF client proxies that reach a computing agent over named pipes, one proxy class per RPC
 * contract, and caches them in a pool keyed by contract type. Each proxy constructor builds a
 * ServiceEndpoint from the contract description, a named-pipe binding with security mode None and
 * the caller's pipe URI, then adds CProcessAuthenticationBehavior to that endpoint. The project,
 * dataset, files and triggers contracts use LargeBufferedNetNamedPipeBinding. File streaming uses
 * a streamed binding with long timeouts, and the remaining contracts keep the default
 * NetNamedPipeBinding limits. RPCServicesProxyPoolBase.Get hands out channels from cached proxies
 * and replaces a proxy once it is faulted, closing or closed, while Dispose aborts every cached
 * proxy.
 */
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Microsoft.Extensions.Primitives;
using Morph.AgentContracts.Behaviours;
using Morph.AgentContracts.RPCContracts;
using Morph.CSContracts.Logging;
using Morph.Server.FSLogic.DatasetPackageOperations.Transport;
using Serilog;

namespace Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy
{
    public class MorphProjectServicesRPCControllerProxy : ProxyClientBase<IMorphProjectServicesRPCController>
    {
        /// <summary>
        /// Goes through LargeBufferedNetNamedPipeBinding, so incoming messages up to 4 MiB are
        /// accepted on this contract.
        /// </summary>
        public MorphProjectServicesRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IMorphProjectServicesRPCController)), new LargeBufferedNetNamedPipeBinding(), new EndpointAddress(pipeAddress)))
        {
            // The behavior is attached after the base constructor has built ChannelFactory from
            // the endpoint; in WCF it must be present before the factory opens, which happens on
            // first channel use.
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class DatasetOperationsRPCControllerProxy : ProxyClientBase<IDatasetOperationsRpcController>
    {
        public DatasetOperationsRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IDatasetOperationsRpcController)), new LargeBufferedNetNamedPipeBinding(), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class FilesRPCControllerProxy : ProxyClientBase<IFilesRPCController>
    {
        public FilesRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IFilesRPCController)), new LargeBufferedNetNamedPipeBinding(), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class TriggersHostRPCControllerControllerProxy : ProxyClientBase<ITriggersHostRPCController>
    {
        public TriggersHostRPCControllerControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(ITriggersHostRPCController)), new LargeBufferedNetNamedPipeBinding(), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class AgentManagementRPCControllerProxy : ProxyClientBase<IAgentManagementRPCController>
    {
        /// <summary>
        /// A plain NetNamedPipeBinding keeps the WCF default receive limit of 65,536 bytes per
        /// message, far below the 4 MiB proxies above.
        /// </summary>
        public AgentManagementRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentManagementRPCController)), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class DrivesMappingRPCControllerProxy : ProxyClientBase<IDrivesMappingRPCController>
    {
        public DrivesMappingRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IDrivesMappingRPCController)), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class RunSessionRPCControllerProxy : ProxyClientBase<IRunSessionRPCController>
    {
        public RunSessionRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IRunSessionRPCController)), new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    public class FilesStreamingRPCControllerProxy : ProxyClientBase<IAgentIncomingStreamingRPCController>
    {
        /// <summary>
        /// Streamed transfer passes message bodies as streams instead of buffering them whole, and
        /// one-hour send and receive timeouts let long file transfers finish; MaxBufferSize is 64 *
        /// 1024 = 65,536 bytes.
        /// </summary>
        public FilesStreamingRPCControllerProxy(Uri pipeAddress)
            : base(new ServiceEndpoint(ContractDescription.GetContract(typeof(IAgentIncomingStreamingRPCController)),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    TransferMode = TransferMode.Streamed,
                    SendTimeout = TimeSpan.FromHours(1),
                    ReceiveTimeout = TimeSpan.FromHours(1),
                    MaxBufferSize = 64 * 1024,
                }, new EndpointAddress(pipeAddress)))
        {
            ChannelFactory.Endpoint.Behaviors.Add(new CProcessAuthenticationBehavior());
        }
    }

    /// <summary>
    /// NetNamedPipeBinding with a large buffer.
    /// </summary>
    public class LargeBufferedNetNamedPipeBinding: NetNamedPipeBinding
    {
        /// <summary>
        /// Only the receive limit differs from the base binding; security mode None matches every
        /// other binding in this file.
        /// </summary>
        public LargeBufferedNetNamedPipeBinding() : base(NetNamedPipeSecurityMode.None)
        {
            // 4 * 1024 * 1024 = 4,194,304 bytes; WCF fails the call when a larger message arrives
            // rather than delivering it.
            MaxReceivedMessageSize = 4 * 1024 * 1024; // 4 MiB
        }
    }

    /// <summary>
    /// Caches one proxy per requested contract and decides when a cached proxy must be rebuilt;
    /// concrete pools supply the proxy construction through CreateNewClient.
    /// </summary>
    public abstract class RPCServicesProxyPoolBase
    {
        /// <summary>
        /// Set once by Dispose; Get checks it first and throws ObjectDisposedException once it is
        /// true.
        /// </summary>
        protected bool disposedValue;

        /// <summary>
        /// Keyed by the contract type passed to Get, not by the proxy's runtime type. Guarded by
        /// locking the dictionary itself, so Get and Dispose never touch it at the same time.
        /// </summary>
        protected readonly Dictionary<Type, ICommunicationObject> dict = new Dictionary<Type, ICommunicationObject>();

        /// <summary>
        /// Called only inside the lock in Get, when no usable proxy is cached for T; the result is
        /// stored and replaces any earlier entry.
        /// </summary>
        public abstract ProxyClientBase<T> CreateNewClient<T>() where T : class;

        /// <summary>
        /// Returns a channel for contract T, reusing the cached proxy when its state allows and
        /// otherwise building a new one. Concurrent callers for the same T therefore share one
        /// proxy.
        /// </summary>
        public T Get<T>() where T : class
        {
            if (disposedValue)
                throw new ObjectDisposedException(nameof(ServicesProxyPool));

            lock (dict)
            {
                // note that the contract name for the level of architecture which is available in the current assembly
                // might be not the most concrete because of the architecture design, so we need to prevent diffent inherited specific
                // Morph Services, keeping them in dictionary by type of base class, not by type of runtime type
                var typeToSearch = typeof(T);
                // The name is used only in log messages.
                var typeToSearchName = typeToSearch.Name;

                if (dict.TryGetValue(typeToSearch, out var cli))
                {
                    var clientBase = cli as ProxyClientBase<T>;
                    // Faulted, Closing and Closed proxies cannot carry new calls, so they are
                    // cleaned up and replaced; Created, Opening and Opened proxies fall through to
                    // reuse.
                    if (clientBase.State == CommunicationState.Faulted || clientBase.State == CommunicationState.Closed || clientBase.State == CommunicationState.Closing)
                    {
                        Loggers.Wcf.Verbose("RPC service {serviceName} in state {state}", typeToSearchName, clientBase.State);

                        // A faulted proxy cannot be closed gracefully, so Abort tears it down at
                        // once.
                        if (clientBase.State == CommunicationState.Faulted)
                        {
                            Loggers.Wcf.Verbose("RPC service {serviceName} calling Abort() due to {state}", typeToSearchName, clientBase.State);
                            clientBase.Abort();
                        }

                        if (clientBase.State == CommunicationState.Closed || clientBase.State == CommunicationState.Closing)
                        {
                            try
                            {
                                Loggers.Wcf.Verbose("RPC service {serviceName} calling Close() due to {state}", typeToSearchName, clientBase.State);
                                clientBase.Close();
                            }
                            catch (Exception ex)
                            {
                                // If Close throws, Abort still releases the proxy so the
                                // replacement below always runs.
                                Loggers.Wcf.Error(ex, "RPC service {serviceName} error occured on Close()", typeToSearchName);
                                clientBase.Abort();
                            }
                        }

                        Loggers.Wcf.Verbose("RPC service {serviceName} call CreateNewClient (revalidation)", typeToSearchName);
                        var proxyClient = CreateNewClient<T>();
                        // Overwrites the stale entry so the next Get for T finds the fresh proxy.
                        dict[typeToSearch] = proxyClient;
                        Loggers.Wcf.Verbose("RPC service {serviceName} GetChannel (revalidation)", typeToSearchName);
                        return proxyClient.GetChannel();
                    }
                    else
                    {
                        // The proxy is in Created, Opening or Opened state and is reused as is.
                        Loggers.Wcf.Verbose("RPC service {serviceName} GetChannel (cached)", typeToSearchName);
                        return clientBase.GetChannel();
                    }
                }
                else
                {
                    Loggers.Wcf.Verbose("RPC service {serviceName} call CreateNewClient (new)", typeToSearchName);
                    // First request for T: the proxy is created and cached before its channel is
                    // returned.
                    var proxyClient = CreateNewClient<T>();
                    dict[typeToSearch] = proxyClient;
                    Loggers.Wcf.Verbose("RPC service {serviceName} GetChannel (new)", typeToSearchName);
                    return proxyClient.GetChannel();
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// With disposing true, every cached proxy is aborted rather than closed, so no pending
        /// call is waited for, and the cache is emptied. A second call does nothing because
        /// disposedValue is already set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (dict)
                    {
                        foreach (var cached in dict)
                        {
                            cached.Value.Abort();
                        }

                        dict.Clear();
                    }
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
