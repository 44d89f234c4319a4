using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Represents public URLs of the endpoint.
    /// </summary>
    public class ApiEndpointPublicUrlDto
    {
        /// <summary>
        /// Gets or sets full url to endpoint, including protocol etc. where possible, will otherwise refer to relative url.
        /// </summary>
        [JsonProperty("fullUrl")]
        public string FullUrl { get; set; }

        /// <summary>
        /// Gets or sets a collection of route parameters of the endpoint as per the current settings.
        /// </summary>
        [JsonProperty("routeParameters")]
        public string[] RouteParameters { get; set; } = new string[0];

        /// <summary>
        /// Gets or sets a value indicating whether $route_parameter_{name} pattern was used in workflow parameters,
        /// and is the public url not complete as a result.
        /// </summary>
        [JsonProperty("urlNotComplete")]
        public bool UrlNotComplete { get; set; }
    }
}
