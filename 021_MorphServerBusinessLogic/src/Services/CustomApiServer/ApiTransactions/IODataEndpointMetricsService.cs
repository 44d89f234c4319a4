/*
 * Declares OData endpoint metrics per space, with the same register, remove and query shape as the
 * API endpoint metrics but keyed by ODataEndpointId.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IODataEndpointMetricsService
{
    void Register (string spaceName, ODataEndpointId endpointId, ApiTransactionResultType result, DateTime requestStartTimeUtc);
    void Remove (string spaceName, ODataEndpointId endpointId);
    void RemoveSpaceData (string spaceName);
    EndpointsCalculatedMetricsDictionary<ODataEndpointId> GetFor(string spaceName);
}
