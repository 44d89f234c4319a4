/*
 * Caches the data connectors of each space, fetched from the dispatcher, and hands out clones. A
 * lookup first checks the dictionary under a short lock. If the entry is stale or missing, it
 * takes a single semaphore and checks again. It then asks the dispatcher for the connector list,
 * deserializes each connector, stores the new collection and returns a clone of it. Only one
 * remote fetch runs at a time, whatever the space.
 */
using Morph.Agent.Model;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCContracts.Dispatcher;
using Morph.AgentContracts.RPCContracts.Shared;
using Morph.AgentContracts.RPCModels.Repository;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Models;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.RepositoryProviders;

namespace Morph.Agent.Services
{
    internal class CachedRemoteRepositoryService : RemoteAgentInteractionBase, ICachedRepositoryService
    {
        private readonly AgentStartupParameters agentStartupParameters;
        private readonly IAgentDispatherRPCClientsPool _agentDispatherRPCClientsPool;
        private readonly IDataConnectorBaseSerializer _dataConnectorBaseSerializer;
        /// <summary>
        /// A count of 1 makes this an awaitable mutex, and it stays held across the await of the
        /// remote call.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by space name. Entries are replaced but never removed, and every access made
        /// outside the semaphore takes lock(_dict).
        /// </summary>
        private Dictionary<string, CachedDataConnectorCollection> _dict = new Dictionary<string, CachedDataConnectorCollection>();

        public CachedRemoteRepositoryService(
            IOptions<AgentStartupParameters> agentStartupParameters,
            IAgentDispatherRPCClientsPool agentDispatherRPCClientsPool,
            IDataConnectorBaseSerializer  dataConnectorBaseSerializer)
        {
            this.agentStartupParameters = agentStartupParameters.Value;
            _agentDispatherRPCClientsPool = agentDispatherRPCClientsPool;
            _dataConnectorBaseSerializer = dataConnectorBaseSerializer;
        }

        public async Task<CachedDataConnectorCollection> GetDataconnectorsAsync(RepositoryCachingDetails repositoryToken)
        {
            if (repositoryToken == null)
            {
                throw new ArgumentNullException(nameof(repositoryToken));
            }

            CachedDataConnectorCollection dataConnectors = null;
            bool found;
            lock (_dict)
            {
                found = _dict.TryGetValue(repositoryToken.SpaceName, out dataConnectors);
            }

            // A cached entry serves the request only if it is at least as new as requested and
            // points at the same repository path. For example, a cached LastUpdated of T+5 s
            // against a requested T is a hit, while a requested T+10 s forces a fetch.
            if (found &&
                dataConnectors.CachingDetails.LastUpdated >= repositoryToken.LastUpdated &&
                dataConnectors.CachingDetails.RepositoryPath == repositoryToken.RepositoryPath)
            {
                return dataConnectors.CloneCollection();
            }

            // After 20 seconds without the semaphore, the call fails with a plain Exception
            // instead of waiting longer.
            var lockAcquired = await _semaphoreSlim.WaitAsync(TimeSpan.FromSeconds(20));

            if (!lockAcquired)
            {
                throw new Exception("Unable to acquire lock to retrive repository within timeout of 20 sec ");
            }

            try
            {
                // Checked again because another caller may have filled the entry while this one
                // waited. Every write happens under the semaphore, so no writer runs during this
                // read.
                if (_dict.TryGetValue(repositoryToken.SpaceName, out var dataConnectors2) &&
                    dataConnectors2.CachingDetails.LastUpdated >= repositoryToken.LastUpdated &&
                    dataConnectors2.CachingDetails.RepositoryPath == repositoryToken.RepositoryPath)
                {
                    return dataConnectors2.CloneCollection();
                }

                return await UnMapResultAsync(async () =>
                {
                    var request = new GetRepositoryConnectorsListRequestDto
                    {
                        RepositoryToken = RepositoryTokenDtoBuilder.ToDto(repositoryToken)
                    };

                    var responseDto = await _agentDispatherRPCClientsPool.Get<IAgentDispatcherRPCController>()
                        .GetRepositoryConnectors(agentStartupParameters.AgentInstanceId, request);

                    var sharedConnectors =
                        responseDto.Connectors.Select(SharedConnectorDtoBuilder.ToModel).ToArray();

                    var receivedDataConnectors =
                        sharedConnectors.Select(x => _dataConnectorBaseSerializer.ToDataConnector(x.ConnectorData)).ToArray();

                    var receivedRepositoryToken = RepositoryTokenDtoBuilder.ToModel(responseDto.RepositoryToken);

                    var newCachedDataCollection = new CachedDataConnectorCollection(receivedDataConnectors,
                        receivedRepositoryToken);

                    lock (_dict)
                    {
                        // Stored under the space name from the token the dispatcher returned,
                        // together with that token's LastUpdated, which later freshness checks
                        // compare against.
                        _dict[receivedRepositoryToken.SpaceName] = newCachedDataCollection;
                    }

                    return newCachedDataCollection.CloneCollection();
                });
            }
            finally
            {
                // Released in finally so that a failing remote call does not leave the semaphore
                // held and make every later fetch time out.
                _semaphoreSlim.Release();
            }
        }
    }
}
