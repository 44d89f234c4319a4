/*
 * Holds a fixed snapshot of calculated metrics per endpoint, all computed for one point in time,
 * and diffs it against an earlier snapshot. CompareWith emits a change event for each endpoint
 * whose metrics differ from the earlier snapshot or that is new. Endpoints present only in the
 * earlier snapshot produce no event.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerEndpointsCalculatedMetricsDictionary
{
    private readonly Dictionary<ApiEndpointId, CustomEndpointMetrics> caclulatedMetricsDict;

    public DateTime DateTime { get; }

    /// <summary>
    /// Each endpoint's metrics are calculated with the same dateTime, so every value in one
    /// snapshot shares that reference time. A duplicate key cannot occur, since the keys come from
    /// a dictionary.
    /// </summary>
    public ApiServerEndpointsCalculatedMetricsDictionary(IDictionary<ApiEndpointId, ApiServerEndpointMetrics> dictionary, DateTime dateTime)
    {
        DateTime = dateTime;
        if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
        var newDict = new Dictionary<ApiEndpointId, CustomEndpointMetrics>();
        foreach (var item in dictionary)
        {
            newDict.Add(item.Key, item.Value.GetCalculated(dateTime));
        }
        caclulatedMetricsDict = newDict;
    }

    public bool TryGetItem(ApiEndpointId apiEndpointId, out CustomEndpointMetrics metrics)
    {
        if (caclulatedMetricsDict.TryGetValue(apiEndpointId, out var result))
        {
            metrics = result;
            return true;
        }
        // On a miss, metrics is null, so callers must check the return value before using it.
        metrics = null;
        return false;
    }

    public List<EndpointMetricsChangedEventData> CompareWith(ApiServerEndpointsCalculatedMetricsDictionary prevVersion)
    {
        var result = new List<EndpointMetricsChangedEventData>();
        if (prevVersion == null) throw new ArgumentNullException(nameof(prevVersion));

        foreach (var current in caclulatedMetricsDict)
        {
            if (prevVersion.TryGetItem(current.Key, out var prev))
            {
                // Relies on the equality of CustomEndpointMetrics; an endpoint with unchanged
                // metrics adds nothing to the list.
                if (current.Value.Equals(prev) == false)
                {
                    Add(result, current);
                }
            }
            else
            {
                Add(result, current);
            }
        }

        return result;
    }

    void Add(List<EndpointMetricsChangedEventData> result, KeyValuePair<ApiEndpointId, CustomEndpointMetrics> current)
    {
        if (result == null) throw new ArgumentNullException(nameof(result));
        // Every event built here carries Some metrics; this class never emits an event with None.
        result.Add(new EndpointMetricsChangedEventData(current.Key, new FSharpOption<CustomEndpointMetrics>(current.Value)));
    }
}
