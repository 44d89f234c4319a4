using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Represents a DTO with relevant API endpoint data.
    /// </summary>
    public sealed class ApiEndpointRefDto
    {
        /// <summary>
        /// Gets or sets the endpoint ID.
        /// </summary>
        [JsonProperty("endpointId")]
        public string EndpointId { get; set; }

        /// <summary>
        /// Gets or sets the endpoint name.
        /// </summary>
        [JsonProperty("endpointName")]
        public string EndpointName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiEndpointRefDto" /> class.
        /// </summary>
        /// <param name="endpointId">Endpoint ID.</param>
        /// <param name="endpointName">Endpoint name.</param>
        public ApiEndpointRefDto(string endpointId, string endpointName)
        {
            // Both values are stored as given, with no null checks.
            EndpointId = endpointId;
            EndpointName = endpointName;
        }
    }
}
