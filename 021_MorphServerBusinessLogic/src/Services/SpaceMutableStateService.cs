using System.Collections.Concurrent;
using System.Transactions;
using Morph.CSContracts.Encryption;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Spaces;

namespace Morph.Server.BusinessLogic.Services;

/// <summary>
/// Serves per-space connector state through a cached provider per space, gated by the freezer and a
/// single global lock.
/// </summary>
public class SpaceMutableStateService : ISpaceMutableStateService, IFreezableService
{

    private readonly IServerCredentialVault _serverCredentialVault;
    private readonly ConcurrentDictionary<string, SpaceSharedConnectorsProvider>    _providerCache = new();
    private readonly IFreezerService                _freezer;
    private readonly RepositoryCryptoProviderFactory _repositoryCryptoProviderFactory;
    private readonly IEventBusPipe<SpaceMutableStateService> _eventBusPipe;
    private readonly SemaphoreSlim                  _semaphore = new(1, 1);
    
    public SpaceMutableStateService(ICryptor cryptor, IServerCredentialVault serverCredentialVault, IFreezerService freezer,
        IEventBusPipe<SpaceMutableStateService> eventBusPipe)
    {
        _serverCredentialVault = serverCredentialVault;
        _freezer = freezer;
        _eventBusPipe = eventBusPipe;
        _repositoryCryptoProviderFactory = new RepositoryCryptoProviderFactory(cryptor);
    }

    public LocalMutableStateProvider GetMutableStateProvider(IServerSpace serverSpace)
    {
        // AddOrUpdate keeps one provider per normalized space name; the update delegate runs on
        // every call, so a changed repository path is noticed on the next access without an
        // explicit removal.
        var provider = _providerCache.AddOrUpdate(serverSpace.NameNormalized, spaceNameNormalized =>
        {
            var repoProvider = new SpaceSharedConnectorsProvider(spaceNameNormalized,
                serverSpace.SpaceSettings.RepositoryFile,
                _repositoryCryptoProviderFactory,
                SharedConnectorsHelper.RetrieveRepositoryReadPassword(serverSpace, _serverCredentialVault));
            return repoProvider;
        }, (spaceNameNormalized, existing) =>
        {
            // Reuses the cached provider only while its repository path matches the current
            // settings; otherwise a new provider is built with a freshly retrieved read password,
            // replacing the old one.
            return existing.RepositoryPath == serverSpace.SpaceSettings.RepositoryFile
                ? existing
                : new SpaceSharedConnectorsProvider(spaceNameNormalized, // re-build the cache if repo file has changed
                    serverSpace.SpaceSettings.RepositoryFile,
                    _repositoryCryptoProviderFactory,
                    SharedConnectorsHelper.RetrieveRepositoryReadPassword(serverSpace, _serverCredentialVault));
        });
        return provider.GetMutableStateProvider();
    }

    /// <summary>
    /// A new wrapper is created on each call, but it sits on the cached provider of that space.
    /// </summary>
    public LocalSharedMemoryService GetSharedMemoryService(IServerSpace serverSpace)
    {
        var mutableStateProvider = GetMutableStateProvider(serverSpace);
        return new LocalSharedMemoryService(mutableStateProvider);
    }

    /// <summary>
    /// After removal, the next access to this space builds a new provider from the current
    /// settings.
    /// </summary>
    public bool TryRemoveProvider(IServerSpace serverSpace)
    {
        // remove from cache
        return _providerCache.TryRemove(serverSpace.NameNormalized, out _);
    }

    public async Task<List<Tuple<MutableStateCompositeKey,MutableState>>> ListStates(IServerSpace space, Guid connectorId,
        string keyStaticTypeId, string keyDynmaicId, int limit, int offset, CancellationToken token)
    {
        // The freeze wait comes before taking the semaphore, so a call blocked on a frozen space
        // does not hold the lock and stall operations on other spaces.
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        // One semaphore shared by all spaces: only one list, read, write, delete or snapshot call
        // runs at a time across the whole service. If the token is cancelled while waiting,
        // nothing was acquired, so the finally block is never reached and no release happens.
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        {
            // The provider is resolved inside the lock, so a repository change applies to this
            // call and later ones rather than to calls already running.
            var provider = GetMutableStateProvider(space);
            // The provider takes offset before limit, the reverse of this method's parameter
            // order.
            return await provider.ListStates(connectorId, keyStaticTypeId, keyDynmaicId, offset, limit, token);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }
    
    public async Task<MutableState> GetState(IServerSpace space, MutableStateCompositeKey stateCompositeKey, CancellationToken token)
    {
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        { 
            var provider = GetMutableStateProvider(space);
            // do not consider soft-deleted entries
            return await provider.GetState(stateCompositeKey.ConnectorId, stateCompositeKey.StaticTypeId, stateCompositeKey.DynamicId, false, token);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }
    
    /// <summary>
    /// Sets the state element and returns a copy of it (<see cref="MutableState"/>).
    /// </summary>
    /// <param name="space">Dataset</param>
    /// <param name="initiatorContext">Context of the initiator of the update</param>
    /// <param name="state">Data</param>
    /// <param name="stateCompositeKey">Connector unique key</param>
    /// <param name="updateStrategy">Update strategy passed to the provider</param>
    /// <param name="adjustedLastUpdated">Time of update</param>
    /// <param name="token">Cancellation token</param>
    /// <param name="overwriteBehavior">How to handle an existing state</param>
    /// <returns>Saved and thus up-to-date copy of the state</returns>
    public async Task<MutableState> SetState(IServerSpace space, InitiatorContext initiatorContext, MutableState state, MutableStateCompositeKey stateCompositeKey,
        DateTime adjustedLastUpdated, UpdateStrategy updateStrategy, CancellationToken token, OverwriteBehavior overwriteBehavior = OverwriteBehavior.OverwriteExisting)
    {
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        { 
            var provider = GetMutableStateProvider(space);

            // The caller's object is cloned so that stamping LastUpdated below never alters the
            // instance the caller still holds.
            state = state.Clone();
            state.LastUpdated = adjustedLastUpdated;
            
            // Only ConnectorId and DynamicId are passed from the key; the static type id is not
            // passed here.
            return await provider.SetState(state, stateCompositeKey.ConnectorId, stateCompositeKey.DynamicId, overwriteBehavior, token, updateStrategy);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }

    public async Task<long> DeleteState(IServerSpace space, MutableStateCompositeKey key, bool softDelete, CancellationToken token)
    {
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        {
            var provider = GetMutableStateProvider(space);
            return await provider.DeleteState(key, softDelete, token);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }

    public async Task<long> DeleteAllStates(IServerSpace space, Guid connectorId, CancellationToken token)
    {
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        {
            var provider = GetMutableStateProvider(space);
            return await provider.DeleteStates(connectorId, token);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }

    public async Task<MutableStateSnapshot> GetSnapshot(IServerSpace space, Guid connectorId, CancellationToken token)
    {
        await _freezer.WaitAsync(space.NameNormalized, token); // wait until space is thawed
         
        await _semaphore.WaitAsync(token); // make calls thread-safe
        try
        {
            var provider = GetMutableStateProvider(space);
            return await provider.GetStatesSnapshot(connectorId, token);
        }
        finally
        {
            // Ensure the semaphore is always released
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Freezing only marks the space in the freezer; calls already past their freeze wait are not
    /// interrupted, while new calls wait until the space is unfrozen.
    /// </summary>
    public void Freeze(string spaceName, object scope, DateTime till)
    {
        _freezer.Freeze(spaceName, scope, till);
    }

    public void Unfreeze(string spaceName, object scope)
    {
        _freezer.Unfreeze(spaceName, scope);
    }
}
