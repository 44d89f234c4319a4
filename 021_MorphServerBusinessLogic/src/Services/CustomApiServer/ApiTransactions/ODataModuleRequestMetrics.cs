/*
 * OData variant of the per-endpoint request metrics; GetAll computes its snapshot at the current
 * UTC time, and the state is empty when omitted.
 */
using System;
using System.Collections.Generic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions
{
    public class ODataModuleRequestMetrics : ModuleRequestMetricsBase<ODataEndpointId>
    {
        public ODataModuleRequestMetrics(string spaceName, IDictionary<ODataEndpointId, ApiServerEndpointMetrics>? state = null) : base(spaceName, state)
        {
        }

        public override EndpointsCalculatedMetricsDictionary<ODataEndpointId> GetAll() => BuildCalculated(DateTime.UtcNow);
    }

}
