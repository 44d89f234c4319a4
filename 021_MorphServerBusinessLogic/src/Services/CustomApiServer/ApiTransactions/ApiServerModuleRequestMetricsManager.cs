/*
 * Holds one lazily loaded pair of API and OData request-metrics objects per normalized space name.
 * Each pair is read from that space's database on first access, written back every ten minutes by
 * a timer, and written once more on Shutdown. Callers reach the pair through GetApiBySpaceName and
 * GetODataBySpaceName, which create the per-space holder on demand. RemoveSpaceData drops a holder
 * without saving it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.DbAccess.CustomApiServerDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerModuleRequestMetricsManager : IApiServerModuleRequestMetricsManager
{
    private readonly IApiServerDbContextProvider _dbContextProvider;
    private readonly IInitiatorContextFactory _initiatorContextFactory;
    private readonly IEventBusPipe<ApiServerServerRequestsMetricsService> _eventBusPipe;
    private readonly Timer _metricsSaveTimer;
    /// <summary>
    /// Used as both the first due time and the period, so the first save happens ten minutes after
    /// construction.
    /// </summary>
    private readonly TimeSpan _saveInterval = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Keyed by normalized space name, so the same space given in a different form maps to one
    /// holder.
    /// </summary>
    private readonly ConcurrentDictionary<string, SingletonMetricsManager> _factoryBySpaceName;

    public ApiServerModuleRequestMetricsManager(
        IApiServerDbContextProvider dbContextProvider,
        IInitiatorContextFactory initiatorContextFactory,
        IEventBusPipe<ApiServerServerRequestsMetricsService> eventBusPipe)
    {
        _dbContextProvider = dbContextProvider;
        _initiatorContextFactory = initiatorContextFactory;
        _eventBusPipe = eventBusPipe;
        _metricsSaveTimer = new Timer(TriggerSave, null, _saveInterval, _saveInterval);
        _factoryBySpaceName = new ConcurrentDictionary<string, SingletonMetricsManager>();
    }

    private void TriggerSave(object state)
    {
        // Pausing the timer while saving means a save that takes longer than the interval is not
        // re-entered by the next tick. The finally block restarts the timer with a full interval
        // even if SaveAll throws.
        _metricsSaveTimer?.ChangeIfNotDisposed(Timeout.Infinite, Timeout.Infinite);
        try
        {
            SaveAll();
        }
        finally
        {
            _metricsSaveTimer?.ChangeIfNotDisposed(_saveInterval, _saveInterval);
        }
    }

    private void SaveAll()
    {
        // Each space is saved on its own. A failure is logged and the loop moves on to the next
        // space.
        foreach (var singletonMetricsManager in _factoryBySpaceName.Values)
        {
            try
            {
                singletonMetricsManager.Save();
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Failed to save metrics for space \"{singletonMetricsManager.SpaceName}\"");
            }
        }
    }

    private SingletonMetricsManager GetOrAddSingleton(string spaceName)
    {
        spaceName = SpaceBaseHelper.NormalizeName(spaceName);
        // Under contention GetOrAdd may run the factory more than once, but only one holder is
        // stored. Creating a holder does not touch the database, because the load is deferred to
        // its Lazy.
        return _factoryBySpaceName.GetOrAdd(spaceName, s => new SingletonMetricsManager(
            spaceName, 
            _dbContextProvider.GetFor(spaceName), 
            _initiatorContextFactory,
            _eventBusPipe));
    }

    public ApiServerModuleRequestMetrics GetApiBySpaceName(string spaceName)
    {
        return GetOrAddSingleton(spaceName).GetApiMetrics();
    }

    public ODataModuleRequestMetrics GetODataBySpaceName(string spaceName)
    {
        return GetOrAddSingleton(spaceName).GetODataMetrics();
    }

    public void RemoveSpaceData(string spaceName)
    {
        // Unsaved changes since the last timer save are not written. A later Get for the same
        // space creates a new holder that reloads from the database.
        _factoryBySpaceName.TryRemove(SpaceBaseHelper.NormalizeName(spaceName),
            out SingletonMetricsManager _);
    }

    public void Shutdown()
    {
        // The timer is disposed, and any running callback awaited, before the final save so no
        // timer callback can run alongside it.
        using (var disposed = new ManualResetEvent(false))
        {
            // Dispose(WaitHandle) signals the event once any running callback has finished. It
            // returns false if the timer was already disposed, in which case there is nothing to
            // wait for.
            if (_metricsSaveTimer.Dispose(disposed))
            {
                disposed.WaitOne();
            }
        }
        SaveAll();
    }

    /// <summary>
    /// Per-space holder that loads both metrics objects from one snapshot and saves them back as
    /// one snapshot.
    /// </summary>
    private class SingletonMetricsManager
    {
        private readonly CustomApiServerDbContext _dbContext;
        private readonly IInitiatorContextFactory _initiatorContextFactory;
        private readonly IEventBusPipe<ApiServerServerRequestsMetricsService> _eventBusPipe;
        /// <summary>
        /// PublicationOnly lets concurrent first accesses each run LoadOrCreateMetrics, with only
        /// one result kept. A load that throws is not cached, so the next access tries again.
        /// </summary>
        private readonly Lazy<(ApiServerModuleRequestMetrics, ODataModuleRequestMetrics)> _metricsLazy;

        public string SpaceName { get; }

        public SingletonMetricsManager(string spaceName, CustomApiServerDbContext dbContext,
            IInitiatorContextFactory initiatorContextFactory, IEventBusPipe<ApiServerServerRequestsMetricsService> eventBusPipe)
        {
            SpaceName = spaceName;
            _dbContext = dbContext;
            _initiatorContextFactory = initiatorContextFactory;
            _eventBusPipe = eventBusPipe;
            _metricsLazy = new Lazy<(ApiServerModuleRequestMetrics, ODataModuleRequestMetrics)>(LoadOrCreateMetrics,
                LazyThreadSafetyMode.PublicationOnly);
        }

        public void Save()
        {
            // A space whose metrics were never accessed has nothing loaded, so skipping it avoids
            // reading the database just to write the same data back.
            if (!_metricsLazy.IsValueCreated)
            {
                return;
            }

            var (api, odata) = _metricsLazy.Value;
            // API and OData entries share one dictionary keyed by the endpoint's string form. On
            // load they are split again by whether the key parses as an OData id.
            var metrics = new Dictionary<string, XDocument>();
            foreach (var kv in api.GetStateByEndpoint())
            {
                metrics[kv.Key.AsString()] = kv.Value.ToXml();
            }

            foreach (var kv in odata.GetStateByEndpoint())
            {
                metrics[kv.Key.AsString()] = kv.Value.ToXml();
            }

            // With no endpoints, nothing is written and the stored snapshot is left as it was.
            if(metrics.Count == 0)
            {
                return;
            }
            
            var snapshot = new EndpointMetricsXmlSnapshot(metrics);

            using ICustomApiServerDbScope scope = _dbContext.CreateScope();
            scope.EndpointMetricsDataService.SaveSnapshot(snapshot);
            scope.Commit();
        }

        public ApiServerModuleRequestMetrics GetApiMetrics()
        {
            return _metricsLazy.Value.Item1;
        }

        public ODataModuleRequestMetrics GetODataMetrics()
        {
            return _metricsLazy.Value.Item2;
        }

        private (ApiServerModuleRequestMetrics, ODataModuleRequestMetrics) LoadOrCreateMetrics()
        {
            using ICustomApiServerDbScope dbScope = _dbContext.CreateScope();
            var stateByEndpoint = dbScope.EndpointMetricsDataService.GetSnapshot().Metrics;
            var apiState = new Dictionary<ApiEndpointId, ApiServerEndpointMetrics>();
            var odataState = new Dictionary<ODataEndpointId, ApiServerEndpointMetrics>();

            foreach (var kv in stateByEndpoint)
            {
                var metrics = ApiServerEndpointMetrics.FromXml(kv.Value);
                // Each key is tried as an OData id first; any key that does not parse is treated
                // as an API endpoint id.
                FSharpOption<ODataEndpointId> odataEndpointIdOpt = ODataEndpointId.TryFromString(kv.Key);
                if (odataEndpointIdOpt.IsSome())
                {
                    odataState[odataEndpointIdOpt.Value] = metrics;
                }
                else
                {
                    apiState[ApiEndpointId.FromString(kv.Key)] = metrics;
                }
            }

            // Only the API metrics object gets the event pipe and initiator factory, which it uses
            // to publish change events.
            return (new ApiServerModuleRequestMetrics(_initiatorContextFactory, _eventBusPipe, SpaceName,
                    apiState),
                new ODataModuleRequestMetrics(SpaceName, odataState));
        }
    }
}
