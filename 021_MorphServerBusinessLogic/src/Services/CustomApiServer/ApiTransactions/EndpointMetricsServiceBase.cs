/*
 * Keeps one metrics object per normalized space name, created on first use by the subclass's
 * GetOrCreateModule. Register, Remove and GetFor normalize the name and forward the call to that
 * object. Modules exposes every cached object for subclass-wide work, and RemoveSpaceData drops an
 * object from the cache.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public abstract class EndpointMetricsServiceBase<TId, TModule> where TModule : ModuleRequestMetricsBase<TId>
{
    private readonly ConcurrentDictionary<string, TModule> _bySpace = new();
    
    protected abstract TModule GetOrCreateModule(string spaceNameNormalized);
    
    /// <summary>
    /// Under contention GetOrCreateModule may run more than once for a space, but only one result
    /// is cached.
    /// </summary>
    protected TModule GetForNormalized(string spaceNameNormalized)
        => _bySpace.GetOrAdd(spaceNameNormalized, GetOrCreateModule);
    
    protected IEnumerable<TModule> Modules => _bySpace.Values;
    
    public void Register(string spaceName, TId endpointId, ApiTransactionResultType result, System.DateTime requestStartTimeUtc)
    {
        string normalizeName = SpaceBaseHelper.NormalizeName(spaceName);
        TModule runMetricsService = GetForNormalized(normalizeName);
        runMetricsService.Record(endpointId, result, requestStartTimeUtc);
    }

    public void Remove(string spaceName, TId endpointId)
    {
        string normalizeName = SpaceBaseHelper.NormalizeName(spaceName);
        // Like Register and GetFor, this creates the space's object if it is not cached yet.
        TModule runMetricsService = GetForNormalized(normalizeName);
        runMetricsService.Remove(endpointId);
    }
    
    public EndpointsCalculatedMetricsDictionary<TId> GetFor(string spaceName)
    {
        string normalizeName = SpaceBaseHelper.NormalizeName(spaceName);
        TModule runMetricsService = GetForNormalized(normalizeName);
        return runMetricsService.GetAll();
    }
    
    public void RemoveSpaceData(string spaceName)
    {
        // Only forgets the cached object; the next call for the space fetches a new one through
        // GetOrCreateModule.
        _bySpace.TryRemove(SpaceBaseHelper.NormalizeName(spaceName), out TModule runMetricsService);
    }
}
