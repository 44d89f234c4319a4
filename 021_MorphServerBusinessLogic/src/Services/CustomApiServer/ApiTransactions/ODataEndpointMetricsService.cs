/*
 * Binds the generic endpoint metrics service to OData endpoints, resolving each space's
 * ODataModuleRequestMetrics from the injected metrics manager by normalized space name.
 */
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ODataEndpointMetricsService : EndpointMetricsServiceBase<ODataEndpointId, ODataModuleRequestMetrics>,
        IODataEndpointMetricsService
    {
        private IApiServerModuleRequestMetricsManager _metricsManager;

        public ODataEndpointMetricsService(IApiServerModuleRequestMetricsManager metricsManager)
        {
            _metricsManager = metricsManager;
        }
        protected override ODataModuleRequestMetrics GetOrCreateModule(string spaceNameNormalized) 
            => _metricsManager.GetODataBySpaceName(spaceNameNormalized);
    }
}
