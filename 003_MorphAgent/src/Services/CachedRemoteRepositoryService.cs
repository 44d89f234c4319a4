/*
 * Fetches a repository's data connectors from the dispatcher over RPC and caches them per
 * repository projection key. A read first checks the dictionary under a lock. A miss or stale
 * entry then goes through a single-slot semaphore, checks again, calls the dispatcher,
 * deserializes the connectors and initializes each one's mutable state before storing the
 * collection, unless the scope is a session. Mutable state providers are kept one per key in a
 * concurrent dictionary and are shared by connector initialization and GetMutableStateProvider.
 * GetConnectorByNameAsync reuses the same fetch path to find one connector by name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Agent.Model;
using Morph.Agent.MutableStates;
using Morph.Agent.ServicesProxy;
using Morph.AgentContracts.RPCModels.Repository;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStateProvider;
using Morph.DataDrivers.RepositoryProviders;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.ComputingAgentsProviders.DtoBuilders;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Microsoft.Extensions.Options;
using ProtoBuf.Grpc;

namespace Morph.Agent.Services
{
    internal class CachedRemoteRepositoryService : ICachedRepositoryService, ICachedConnectorRetriever
    {
        private readonly AgentStartupParameters agentStartupParameters;
        private readonly IDispatcherRPCServicesProxyPool _agentDispatherRPCClientsPool;
        private readonly IDataConnectorBaseSerializer _dataConnectorBaseSerializer;

        /// <summary>
        /// Has one slot, so only one remote fetch runs at a time across all keys, not just per key.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Guarded by lock(_dict) for the fast-path read and the write; entries are replaced whole
        /// rather than modified.
        /// </summary>
        private readonly Dictionary<ProjectedCollectionKey, CachedDataConnectorCollection> _dict = new Dictionary<ProjectedCollectionKey, CachedDataConnectorCollection>();
        private readonly ConcurrentDictionary<MutableStateProviderKey, WcfMutableStateProvider> _mutableStateProviders = new ConcurrentDictionary<MutableStateProviderKey, WcfMutableStateProvider>();

        public CachedRemoteRepositoryService(
            IOptions<AgentStartupParameters> agentStartupParameters,
            IDispatcherRPCServicesProxyPool agentDispatherRPCClientsPool,
            IDataConnectorBaseSerializer dataConnectorBaseSerializer)
        {
            // Options are read once here, so later changes to the bound parameters do not reach
            // this instance.
            this.agentStartupParameters = agentStartupParameters.Value;
            _agentDispatherRPCClientsPool = agentDispatherRPCClientsPool;
            _dataConnectorBaseSerializer = dataConnectorBaseSerializer;
        }

        /// <summary>
        /// The factory delegate takes a controller from the pool each time the provider invokes it,
        /// rather than holding one client for the provider's lifetime.
        /// </summary>
        private WcfMutableStateProvider GetProviderForSpace(RepositoryCachingDetails repoToken)
        {
            return _mutableStateProviders.GetOrAdd(MutableStateProviderKey.FromCachingDetails(repoToken), _ =>
                WcfMutableStateProvider.ForSpace(
                    new WcfMutableStateProvider.MutableStateRpcControllerFactory(() =>
                    {
                        Loggers.Wcf.Verbose("getting IMutableStateRPCController from pool");
                        return _agentDispatherRPCClientsPool.Get<AgentContracts.RPCContracts.Dispatcher.IMutableStateRPCController>();
                    }),
                    repoToken,
                    agentStartupParameters.AgentInstanceId));
        }

        public async Task<CachedDataConnectorCollection> GetDataconnectorsAsync(RepositoryCachingDetails repositoryToken)
        {
            if (repositoryToken == null)
                throw new ArgumentNullException(nameof(repositoryToken));

            var cacheKey = ProjectedCollectionKey.FromCachingDetails(repositoryToken);
            // Session-scoped tokens bypass the cache entirely: they are never looked up or stored,
            // so every such call goes to the dispatcher.
            var cacheable = repositoryToken.ScopeKind != RepositoryCachingScopeKind.Session;

            CachedDataConnectorCollection existing = null;
            bool found;
            lock (_dict)
            {
                found = cacheable && _dict.TryGetValue(cacheKey, out existing);
            }

            if (found)
            {
                // An entry counts as fresh only if it is at least as new as the request and has
                // the same path. For example, if the cached LastUpdated is 10 and the request's is
                // 12, the entry is refetched; if the request's is 8, the cached entry is used.
                if (existing.CachingDetails.LastUpdated >= repositoryToken.LastUpdated &&
                    existing.CachingDetails.RepositoryPath == repositoryToken.RepositoryPath)
                {
                    return existing.CloneCollection();
                }
            }

            // After 20 seconds without the slot, this throws instead of fetching unguarded.
            if (!await _semaphoreSlim.WaitAsync(TimeSpan.FromSeconds(20D)).ConfigureAwait(continueOnCapturedContext: false))
            {
                throw new Exception("Unable to acquire lock to retrive repository within timeout of 20 sec ");
            }

            try
            {
                // Checked again because another caller may have refreshed the entry while this one
                // waited on the semaphore.
                if (cacheable && _dict.TryGetValue(cacheKey, out var existingAfterLock))
                {
                    if (existingAfterLock.CachingDetails.LastUpdated >= repositoryToken.LastUpdated &&
                        existingAfterLock.CachingDetails.RepositoryPath == repositoryToken.RepositoryPath)
                    {
                        return existingAfterLock.CloneCollection();
                    }
                }

                var request = new GetRepositoryConnectorsListRequestDto
                {
                    RepositoryToken = RepositoryTokenDtoBuilder.ToDto(repositoryToken)
                };

                // A client is taken from the pool for each fetch.
                var agentRPCClient = _agentDispatherRPCClientsPool.Get<AgentContracts.RPCContracts.Dispatcher.IMutableStateRPCController>();
                var responseDto = await agentRPCClient.GetRepositoryConnectors(request, default(CallContext)).ConfigureAwait(continueOnCapturedContext: false);

                var reposConnectors = responseDto.Connectors.Select(SharedConnectorDtoBuilder.ToModel).ToArray();

                var receivedDataConnectors = reposConnectors.Select(x =>
                    _dataConnectorBaseSerializer.ToDataConnector(x.ConnectorData, x.Id)).ToArray();

                // The token from the response, not the request, drives provider lookup and is
                // stored. Later freshness checks therefore compare against the dispatcher's
                // LastUpdated and path.
                var receivedRepositoryToken = RepositoryTokenDtoBuilder.ToModel(responseDto.RepositoryToken);

                foreach (var connector in receivedDataConnectors)
                {
                    // Connectors are initialized one after another. If one fails, the exception
                    // leaves before anything is cached.
                    await connector.InitializeMutableStateAsync(GetProviderForSpace(receivedRepositoryToken), CancellationToken.None).ConfigureAwait(false);
                }

                // A null status list yields an empty dictionary. ToDictionary throws if two
                // statuses share a ConnectorId.
                Dictionary<Guid, RuntimeConnectorCredentialStatus> receivedCredentialStatus =
                    responseDto.RuntimeCredentialStatuses
                    ?.Select(RuntimeConnectorCredentialStatusDtoBuilder.ToModel)
                    .ToDictionary(s => s.ConnectorId)
                    ?? new Dictionary<Guid, RuntimeConnectorCredentialStatus>();

                var newCollection = new CachedDataConnectorCollection(receivedDataConnectors, receivedRepositoryToken, receivedCredentialStatus);

                if (cacheable)
                {
                    lock (_dict)
                    {
                        _dict[cacheKey] = newCollection;
                    }
                }

                // Callers get CloneCollection's result rather than newCollection itself, matching
                // the cache-hit paths.
                return newCollection.CloneCollection();
            }
            finally
            {
                // Releasing in finally keeps a failed RPC or deserialization from holding the
                // slot, which would make every later fetch time out.
                _semaphoreSlim.Release();
            }
        }

        public Task<MutableStateProviderBase> GetMutableStateProvider(RepositoryCachingDetails repositoryToken)
        {
            // The provider is obtained synchronously and wrapped in a completed task.
            return Task.FromResult<MutableStateProviderBase>(GetProviderForSpace(repositoryToken));
        }

        public async Task<Microsoft.FSharp.Core.FSharpOption<DataConnectorBase>> GetConnectorByNameAsync(RepositoryCachingDetails repositoryToken, ConnectorName connectorName)
        {
            DataConnectorCollection collection = await GetDataconnectorsAsync(repositoryToken).ConfigureAwait(continueOnCapturedContext: false);
            // FindByKey matches on the name's string form. A null result becomes None.
            return OptionExt.SomeIfNotNull(collection.WithRuntimeGuard().FindByKey(connectorName.AsString()));
        }
    }
}
