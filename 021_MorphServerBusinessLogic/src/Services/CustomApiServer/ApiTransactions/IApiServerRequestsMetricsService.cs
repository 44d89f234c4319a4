/*
 * Declares per-space API endpoint metrics, where each request registers its endpoint, result type
 * and UTC start time.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiServerRequestsMetricsService
{
    void Register(string spaceName, ApiEndpointId endpointId, ApiTransactionResultType result, DateTime requestStartTimeUtc);
    void Remove(string spaceName, ApiEndpointId endpointId);
    void RemoveSpaceData(string spaceName);
    /// <summary>
    /// Computed metrics for one space come back keyed by ApiEndpointId.
    /// </summary>
    EndpointsCalculatedMetricsDictionary<ApiEndpointId> GetFor(string spaceName);
}
