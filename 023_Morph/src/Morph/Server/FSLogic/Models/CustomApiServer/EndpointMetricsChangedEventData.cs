using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// An API endpoint whose request metrics changed, with its metrics now (None when it has none).
    /// </summary>
    [Serializable]
    public sealed class EndpointMetricsChangedEventData
    {
        public EndpointMetricsChangedEventData(ApiEndpointId endpointId, FSharpOption<CustomEndpointMetrics> metrics)
        {
            this.EndpointId = endpointId;
            this.Metrics = metrics;
        }

        public ApiEndpointId EndpointId { get; }

        public FSharpOption<CustomEndpointMetrics> Metrics { get; }
    }
}
