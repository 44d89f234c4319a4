/*
 * Tracks request metrics per endpoint id for one space in a ConcurrentDictionary, optionally
 * seeded from earlier state. Record creates an endpoint's entry on first use and counts successes
 * and failures. Derived classes expose calculated snapshots through BuildCalculated, and
 * GetStateByEndpoint returns the raw entries.
 */
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public abstract class ModuleRequestMetricsBase<TId>
    {
        private readonly ConcurrentDictionary<TId, ApiServerEndpointMetrics> _moduleRequestsMetrics;

        protected ModuleRequestMetricsBase(string spaceName, IDictionary<TId, ApiServerEndpointMetrics>? state)
        {
            SpaceName = spaceName;
            // The seed dictionary is copied, so later changes to it do not reach this instance.
            _moduleRequestsMetrics = state == null
                ? new ConcurrentDictionary<TId, ApiServerEndpointMetrics>()
                : new ConcurrentDictionary<TId, ApiServerEndpointMetrics>(state);
        }

        protected string SpaceName { get; }

        /* Snapshot of the recorded requests calculated for a point in time */
        public abstract EndpointsCalculatedMetricsDictionary<TId> GetAll();

        public void Record(TId endpointId, ApiTransactionResultType result, DateTime requestStartTimeUtc)
        {
            // Get-or-add: an existing entry is returned as is, so concurrent calls for one
            // endpoint share one metrics object.
            var moduleRequestMetrics = this._moduleRequestsMetrics.AddOrUpdate
            (
                endpointId,
                _ => new ApiServerEndpointMetrics(),
                (_, existing) => existing
            );

            // Results other than Ok, ServerError and BadRequest still create the entry but count
            // nothing.
            switch (result)
            {
                case ApiTransactionResultType.Ok:
                    moduleRequestMetrics.IncrementLastRequest(requestStartTimeUtc);
                    break;
                case ApiTransactionResultType.ServerError:
                case ApiTransactionResultType.BadRequest:
                    moduleRequestMetrics.IncrementLastFailure(requestStartTimeUtc);
                    break;
            }
        }

        public void Remove(TId endpointId) => _moduleRequestsMetrics.TryRemove(endpointId, out _);

        /// <summary>
        /// The dictionary is new, but the metric objects in it are shared with the live state.
        /// </summary>
        public IDictionary<TId, ApiServerEndpointMetrics> GetStateByEndpoint()
            => _moduleRequestsMetrics.ToDictionary(p => p.Key, p => p.Value);

        protected EndpointsCalculatedMetricsDictionary<TId> BuildCalculated(DateTime dateTime)
            => new EndpointsCalculatedMetricsDictionary<TId>(_moduleRequestsMetrics, dateTime);
    }
}
