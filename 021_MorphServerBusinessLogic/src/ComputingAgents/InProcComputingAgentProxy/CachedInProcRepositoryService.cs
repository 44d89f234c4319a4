/*
 * Gives in-process callers a space's data connectors, projected through credential capsules, and
 * the space's mutable state provider. GetDataconnectorsAsync resolves the space by name and serves
 * a cached collection for non-user scopes while it is still current. Otherwise it projects the
 * connectors, gathers their runtime credential statuses, stamps the result with the space's
 * caching details, and stores it for non-user scopes. GetConnectorByNameAsync finds a single
 * connector through that same path and cache. A missing space comes back as a faulted task rather
 * than a thrown exception.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.MutableStateProvider;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.BusinessLogic.ComputingAgentsProviders;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using System.Collections.Concurrent;

namespace Morph.Server.BusinessLogic.ComputingAgents.InProcComputingAgentProxy
{
    /// <summary>
    /// Uses existing services to build a model of a repository (datasetConnectors).
    /// Note: this is different from "agents" caching of Repositories
    /// </summary>
    public class CachedInProcRepositoryService : ICachedRepositoryService, ICachedConnectorRetriever
    {
        private readonly ISpaceSharedConnectorsService _spaceSharedConnectorsService;
        private readonly ISpaceMutableStateService _mutableStateService;
        private readonly ISpacesManager _spacesManager;
        private readonly ICredentialCapsuleProjectionService _capsuleProjectionService;
        /// <summary>
        /// Holds projected collections keyed by the token's scope, and only non-user scopes are
        /// ever stored. If two callers miss at the same time, both project, and the later write
        /// replaces the earlier entry.
        /// </summary>
        private readonly ConcurrentDictionary<ProjectedCollectionKey, CachedDataConnectorCollection> _projectedCollectionCache = new();

        public CachedInProcRepositoryService(
            ISpaceSharedConnectorsService spaceSharedConnectorsService,
            ISpaceMutableStateService mutableStateService,
            ISpacesManager spacesManager,
            ICredentialCapsuleProjectionService capsuleProjectionService)
        {
            _spaceSharedConnectorsService = spaceSharedConnectorsService;
            _mutableStateService = mutableStateService;
            _spacesManager = spacesManager;
            // Only the projection service is rejected when null. The other three dependencies are
            // stored as given.
            _capsuleProjectionService = capsuleProjectionService ?? throw new ArgumentNullException(nameof(capsuleProjectionService));
        }

        public Task<CachedDataConnectorCollection> GetDataconnectorsAsync(RepositoryCachingDetails repositoryToken)
        {
            ArgumentNullException.ThrowIfNull(repositoryToken);

            var space = _spacesManager.GetSpace(repositoryToken.SpaceName);
            if (space == null)
            {
                // Returned as a faulted task, so the error reaches the caller on await. A null
                // token, by contrast, throws before any task exists.
                return Task.FromException<CachedDataConnectorCollection>(new Exception("Space not found"));
            }

            // Build the projected cache key from the repositoryToken's scope
            var cacheKey = ProjectedCollectionKey.FromCachingDetails(repositoryToken);

            // Check cache validity (system scope only; user scope is always projected anew)
            var isSystemScope = repositoryToken.ScopeKind != RepositoryCachingScopeKind.ProjectedUserScope;
            // A hit needs four things: a non-user scope, an existing entry, a stored LastUpdated
            // no older than the token's, and an equal path ignoring case. For example, an entry
            // stamped 10 serves tokens stamped 10 or 8, but a token stamped 12 forces a new
            // projection that replaces the entry.
            if (isSystemScope
                && _projectedCollectionCache.TryGetValue(cacheKey, out var cachedCollection)
                && cachedCollection.CachingDetails.LastUpdated >= repositoryToken.LastUpdated
                && string.Equals(cachedCollection.CachingDetails.RepositoryPath, repositoryToken.RepositoryPath, StringComparison.OrdinalIgnoreCase))
            {
                // The stored instance is never handed out itself. Both this path and the miss path
                // return CloneCollection().
                return Task.FromResult(cachedCollection.CloneCollection());
            }

            // Project connectors through capsules
            var scope = ExtractScope(repositoryToken);
            var projectionResult = _capsuleProjectionService.GetProjectedConnectors(space, scope);

            // Items whose projection produced no connector are left out.
            var connectors = projectionResult.Items
                .Where(p => p.ProjectedConnector != null)
                .Select(p => p.ProjectedConnector)
                .ToList();

            // ToDictionary throws ArgumentException if two items report the same ConnectorId.
            // Because this method is not async, that exception reaches the caller directly.
            var credentialStatusByConnector = projectionResult.Items
                .Where(p => p.ProjectedConnector != null && p.RuntimeCredentialStatus != null)
                .ToDictionary(p => p.RuntimeCredentialStatus!.ConnectorId,
                    p => p.RuntimeCredentialStatus!);

            // Get space caching details
            var spaceCachingDetails = _spaceSharedConnectorsService.GetRepositoryCachingDetails(space);
            // When the space's caching details cannot be read, the token's own LastUpdated, path
            // and space name are stamped instead. The next call's cache check then compares
            // against those values.
            var sourceToken = spaceCachingDetails.IsOk ? spaceCachingDetails.ResultValue : repositoryToken;

            // Attach the original scope kind and user to the collection's caching details
            var collectionCachingDetails = new RepositoryCachingDetails(
                sourceToken.LastUpdated, sourceToken.RepositoryPath, sourceToken.SpaceName,
                repositoryToken.ScopeKind, repositoryToken.UserAccountId);
            var result = new CachedDataConnectorCollection(
                connectors, collectionCachingDetails, credentialStatusByConnector);

            // Cache the result for system scope
            if (isSystemScope)
            {
                _projectedCollectionCache[cacheKey] = result;
            }

            return Task.FromResult(result.CloneCollection());
        }

        /// <summary>
        /// Uses the same space lookup and faulted-task behaviour as GetDataconnectorsAsync. The
        /// provider comes straight from the mutable state service, with no caching here.
        /// </summary>
        public Task<MutableStateProviderBase> GetMutableStateProvider(RepositoryCachingDetails repositoryToken)
        {
            ArgumentNullException.ThrowIfNull(repositoryToken);
            var space = _spacesManager.GetSpace(repositoryToken.SpaceName);
            if (space == null)
            {
                return Task.FromException<MutableStateProviderBase>(new Exception("Space not found"));
            }
            return Task.FromResult<MutableStateProviderBase>(_mutableStateService.GetMutableStateProvider(space));
        }

        /// <summary>
        /// Goes through GetDataconnectorsAsync, so it shares that cache and projection, and a
        /// missing name yields None. Because this method is async, even the null-token check
        /// surfaces through the returned task.
        /// </summary>
        public async Task<FSharpOption<DataConnectorBase>> GetConnectorByNameAsync(
            RepositoryCachingDetails repositoryToken,
            ConnectorName connectorName)
        {
            ArgumentNullException.ThrowIfNull(repositoryToken);
            var connectors = await GetDataconnectorsAsync(repositoryToken).ConfigureAwait(false);
            return OptionExt.SomeIfNotNull(connectors.WithRuntimeGuard().FindByKey(connectorName.AsString()));
        }

        /// <summary>
        /// Resolves for a user only when the scope is ProjectedUserScope and a user account id is
        /// present. A user scope without an id falls back to SharedOnly, as every other scope does.
        /// </summary>
        private static CredentialResolutionScope ExtractScope(RepositoryCachingDetails repositoryToken)
        {
            // When caching details carry ProjectedUserScope, extract user for resolution
            if (repositoryToken.ScopeKind == RepositoryCachingScopeKind.ProjectedUserScope
                && FSharpOption<string>.get_IsSome(repositoryToken.UserAccountId))
            {
                return CredentialResolutionScope.ForUser(repositoryToken.UserAccountId.Value);
            }
            return CredentialResolutionScope.SharedOnly();
        }
    }
}
