/*
 * Keeps a cached snapshot of calculated metrics for one space's API endpoints and publishes which
 * endpoints changed between snapshots. The base class holds the raw per-endpoint state, which is
 * seeded from the optional state dictionary. The snapshot is built once in the constructor and
 * rebuilt only by TriggerMetricUpdate. That method diffs the new snapshot against the old one,
 * swaps it in, and enqueues one event listing the changed endpoints.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerModuleRequestMetrics : ModuleRequestMetricsBase<ApiEndpointId>
{
    private readonly IInitiatorContextFactory _initiatorContextFactory;
    private readonly IEventBusPipe<ApiServerServerRequestsMetricsService> _eventBusPipe;
    /// <summary>
    /// Replaced whole on each update, so GetAll returns values as of the last rebuild rather than
    /// the current time.
    /// </summary>
    private EndpointsCalculatedMetricsDictionary<ApiEndpointId> _currentMetricsDictionary;

    public ApiServerModuleRequestMetrics(
        IInitiatorContextFactory initiatorContextFactory,
        IEventBusPipe<ApiServerServerRequestsMetricsService> eventBusPipe,
        string spaceName,
        IDictionary<ApiEndpointId, ApiServerEndpointMetrics> state = null) : base(spaceName, state)
    {
        _initiatorContextFactory = initiatorContextFactory;
        _eventBusPipe = eventBusPipe ?? throw new System.ArgumentNullException(nameof(eventBusPipe));
        // Built here so GetAll has a snapshot before the first periodic update runs.
        _currentMetricsDictionary = BuildCalculated(System.DateTime.UtcNow);
    }

    public override EndpointsCalculatedMetricsDictionary<ApiEndpointId> GetAll()
    {
        return _currentMetricsDictionary;
    }

    public void TriggerMetricUpdate()
    {
        var newDictionary = BuildCalculated(System.DateTime.UtcNow);
        // Diff yields only endpoints that are new or unequal to the previous snapshot, so
        // endpoints dropped since then are never reported.
        var changedEndpoints = newDictionary.Diff(_currentMetricsDictionary)
            .Select(kv => new EndpointMetricsChangedEventData(kv.Key, Microsoft.FSharp.Core.FSharpOption<CustomEndpointMetrics>.Some(kv.Value)))
            .ToList();
        
        // The swap happens before publishing, so readers reached by the event already see the new
        // snapshot through GetAll.
        _currentMetricsDictionary = newDictionary;
        
        if (changedEndpoints.Count > 0)
        {
            _eventBusPipe.EnqueueEvent(new CustomApiServerRequestsMetricsChangedEvent(
                _initiatorContextFactory.ForSystemModule<ApiServerModuleRequestMetrics>(), 
                SpaceName, 
                changedEndpoints));
        }
    }
}
