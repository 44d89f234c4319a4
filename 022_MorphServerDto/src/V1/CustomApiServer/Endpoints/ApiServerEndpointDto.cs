using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Represents a custom API server endpoint.
    /// </summary>
    public class ApiServerEndpointDto
    {
        /// <summary>
        /// Gets or sets endpoint ID.
        /// </summary>
        [JsonProperty("endpointId")]
        public string EndpointId { get; set; }

        /// <summary>
        /// Gets or sets endpoint public urls.
        /// </summary>
        [JsonProperty("publicUrl")]
        public ApiEndpointPublicUrlDto PublicUrl { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        [JsonProperty("status")]
        public ApiEndpointStatusDto Status { get; set; }

        /// <summary>
        /// Gets or sets endpoint configuration. Required info to make an appropriate assignment, is given here, as some endpoints might not have access to the environment they belong to. The assumption is that modifications to environment does not require
        /// change in embedded in endpoints settings, which is in line with current plans.
        /// </summary>
        [JsonProperty("configuration")]
        public ApiServerEndpointConfigurationDto Configuration { get; set; }

        /// <summary>
        /// Gets or sets the metrics. Will be sent only upon request in full version of the endpoints response.
        /// </summary>
        [JsonProperty("metrics", NullValueHandling = NullValueHandling.Ignore)]
        public EndpointMetricsDto Metrics { get; set; }


        /// <summary>
        /// Gets or sets the endpoints that the project is shared with.
        /// </summary>
        [JsonProperty("projectSharing")]
        public ApiEndpointRefDto[] ProjectSharing { get; set; }
    }
}
