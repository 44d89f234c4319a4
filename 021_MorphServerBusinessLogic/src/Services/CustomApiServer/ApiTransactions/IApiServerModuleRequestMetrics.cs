/*
 * Contract for per-space API request metrics: pushing transactions, reading calculated metrics for
 * all endpoints, triggering recalculation, and removing an endpoint.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public interface IApiServerModuleRequestMetrics
{
    string SpaceName { get; }

    void Push(ApiServerTransaction request);
    ApiServerEndpointsCalculatedMetricsDictionary GetAll();
    void TriggerMetricUpdate();
    void Remove(ApiEndpointId endpointId);
}
