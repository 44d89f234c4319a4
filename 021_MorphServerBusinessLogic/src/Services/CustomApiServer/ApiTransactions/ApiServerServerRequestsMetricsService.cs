/*
 * Routes API endpoint metric registrations to per-space metrics objects supplied by the metrics
 * manager. Every 2.5 seconds it asks each known space to recompute its metrics and publish
 * changes. The base class caches the manager's object per space, so recording and publishing act
 * on the same instance the manager saves.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerServerRequestsMetricsService :
    EndpointMetricsServiceBase<ApiEndpointId, ApiServerModuleRequestMetrics>, IApiServerRequestsMetricsService
{
    private readonly IEventBusPipe<ApiServerServerRequestsMetricsService> _eventBusPipe;
    private readonly IApiServerModuleRequestMetricsManager _metricsManager;
    private readonly Timer _metricsRealtimeThrottlingTimer;
    private readonly TimeSpan _refreshInterval = TimeSpan.FromSeconds(2.5);

    public ApiServerServerRequestsMetricsService(IEventBusPipe<ApiServerServerRequestsMetricsService> eventBusPipe,
        IApiServerModuleRequestMetricsManager metricsManager)
    {
        _eventBusPipe = eventBusPipe;
        _metricsManager = metricsManager;
        // Period and first due time are both 2.5 seconds; the callback pauses and restarts the
        // timer itself.
        _metricsRealtimeThrottlingTimer = new Timer(TriggerMetricUpdate, null, _refreshInterval, _refreshInterval);
    }

    protected override ApiServerModuleRequestMetrics GetOrCreateModule(string spaceNameNormalized)
    {
        // Returns the manager's shared instance, so the base cache and the manager hold the same
        // object for a space.
        return _metricsManager.GetApiBySpaceName(spaceNameNormalized);
    }

    private void TriggerMetricUpdate(object state)
    {
        // Pausing keeps a slow pass from overlapping the next tick.
        _metricsRealtimeThrottlingTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        try
        {
            // Covers only spaces that were registered, removed or read through this service. An
            // exception from one space ends this pass for the rest; it is logged, and the finally
            // block restarts the timer.
            foreach (var value in Modules)
            {
                value.TriggerMetricUpdate();
            }

            return;
        }
        catch (Exception ex)
        {
            _eventBusPipe.LogException(ex, $"{nameof(TriggerMetricUpdate)} failed");
        }
        finally
        {
            _metricsRealtimeThrottlingTimer?.Change(_refreshInterval, _refreshInterval);
        }
    }
}
