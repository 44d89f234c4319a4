/*
 * Keeps at most one opened WCF client per dispatcher contract type and hands out its channel. Get
 * reuses a stored client while it is usable; otherwise it releases that client and creates a
 * replacement through CreateNewClient. CreateNewClient picks the concrete client and pipe URI for
 * the contract and opens it. All lookups and replacements happen under a lock on the dictionary.
 * Dispose aborts every client and makes later calls throw ObjectDisposedException.
 */
using Morph.Agent.Model;
using Morph.AgentContracts.Helpers;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.Server.BusinessLogic.ComputingAgents.RemoteComputingAgentProxy.ServicesProxy;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Morph.Agent.ServicesProxy
{
    /// <summary>  Pool for ServicesProxy (WCF clients) which handles connection failures and just reopens new one  </summary> 
    public class AgentDispatherRPCClientsPool : IAgentDispatherRPCClientsPool, IDisposable
    {
        private readonly INamedPipeUriBuilder namedPipeUriBuilder;
        private readonly IOptions<AgentStartupParameters> agentStartupParameters;

        public AgentDispatherRPCClientsPool(INamedPipeUriBuilder namedPipeUriBuilder,
            IOptions<AgentStartupParameters> agentStartupParameters)
        {
            this.namedPipeUriBuilder = namedPipeUriBuilder;
            this.agentStartupParameters = agentStartupParameters;
        }

        bool disposedValue;

        /// <summary>
        /// Maps each contract type to its ProxyClientBase&lt;T&gt;, stored as ICommunicationObject
        /// so that one dictionary can hold clients of different contracts.
        /// </summary>
        readonly Dictionary<Type, ICommunicationObject> dict = new Dictionary<Type, ICommunicationObject>();

        public T Get<T>() where T : class
        {
            if (disposedValue) throw new ObjectDisposedException("ServicesProxyPool");

            lock (dict)
            {
                var type = typeof(T);
                if (dict.TryGetValue(type, out var proxy))
                {
                    // The cast holds because the entry under typeof(T) is only ever set from
                    // CreateNewClient<T>.
                    var channel = (ProxyClientBase<T>)proxy;
                    // Created, Opening and Opened clients are reused; only Faulted, Closed and
                    // Closing ones are replaced.
                    if ((channel.State != CommunicationState.Faulted)
                        &&
                        (channel.State != CommunicationState.Closed)
                        &&
                        (channel.State != CommunicationState.Closing))
                    {
                        return channel.GetChannel();
                    }
                    else
                    {
                        // A faulted client can only be aborted. Abort moves it to Closed, so the
                        // next check also calls Close on it before the replacement is stored.
                        if (channel.State == CommunicationState.Faulted)
                        {
                            channel.Abort();
                        }

                        if ((channel.State == CommunicationState.Closed) || (channel.State == CommunicationState.Closing))
                        {
                            channel.Close();
                        }

                        var newClient = CreateNewClient<T>();
                        dict[type] = newClient;
                        return newClient.GetChannel();
                    }
                }
                else
                {
                    var newClient = CreateNewClient<T>();
                    dict[type] = newClient;
                    return newClient.GetChannel();
                }
            }
        }

        /// <summary>  Creates a new client and opens it </summary> 
        public ProxyClientBase<T> CreateNewClient<T>() where T : class
        {
            if (disposedValue) throw new ObjectDisposedException("ServicesProxyPool");

            ProxyClientBase<T> newClient = null;

            // Type patterns with when guards select the client. Any other contract throws
            // NotSupportedException, so Get supports only these two.
            switch (typeof(T))
            {
                case Type t when t.Equals(typeof(IAgentDispatcherRPCController)):
                    newClient = new AgentDispatherRPCClient(namedPipeUriBuilder.BuidDispatherWcfHostUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
                    break;

                case Type t when t.Equals(typeof(IAgentDispatcherRunSessionReportingRPCController)):
                    newClient = new AgentDispatcherRunSessionReportingRPCClient(namedPipeUriBuilder.BuildRunSessionReportingUri(agentStartupParameters.Value.AgentDispatcherId)) as ProxyClientBase<T>;
                    break;

                default:

                    throw new NotSupportedException("Not supported constract for agent pooling.");
            }
            // Opened synchronously while Get holds the lock, so other Get calls wait for the pipe
            // to open. If Open throws, nothing is stored and the next Get tries again.
            newClient.Open();

            return newClient;
        }

        // following simple dispose pattern
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (dict)
                    {
                        foreach (var item in dict)
                        {
                            // Clients are aborted rather than closed, so pending calls are not
                            // waited for. The flag is set afterwards, so later Get calls throw.
                            item.Value.Abort();
                        }
                        dict.Clear();
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
