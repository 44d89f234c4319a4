/*
 * An unchanging snapshot of calculated metrics per endpoint, computed once from raw metrics at a
 * given time. It can report which entries differ from an earlier snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models.CustomApiServer;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class EndpointsCalculatedMetricsDictionary<TId>
{
    private readonly Dictionary<TId, CustomEndpointMetrics> _dict;

    public DateTime DateTime { get; }

    public EndpointsCalculatedMetricsDictionary(IDictionary<TId, ApiServerEndpointMetrics> dictionary, DateTime dateTime)
    {
        ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
        DateTime = dateTime;
        // Each endpoint's GetCalculated is evaluated once, at the given time; later reads return
        // these values unchanged.
        _dict = dictionary.ToDictionary(item => item.Key, item => item.Value.GetCalculated(dateTime));
    }

    public bool TryGetItem(TId endpointId, out CustomEndpointMetrics metrics)
    {
        return _dict.TryGetValue(endpointId, out metrics);
    }

    /// <summary>
    /// Yields entries that are missing from prevVersion or unequal to it; keys found only in
    /// prevVersion are not yielded. For example, prev {A:x, B:y} and this {A:x, C:z} yield only C.
    /// </summary>
    public IEnumerable<KeyValuePair<TId, CustomEndpointMetrics>> Diff(EndpointsCalculatedMetricsDictionary<TId> prevVersion)
    {
        ArgumentNullException.ThrowIfNull(prevVersion, nameof(prevVersion));
        foreach (var kvp in _dict)
        {
            if (!prevVersion.TryGetItem(kvp.Key, out var prevMetrics) || !kvp.Value.Equals(prevMetrics))
            {
                yield return kvp;
            }
        }
    }
}
