using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Represents a rule in usage of http method by endpoints of environment.
    /// </summary>
    public class HttpMethodAllowanceDto
    {
        /// <summary>
        /// Http method
        /// </summary>
        [JsonProperty("httpMethod")]
        public string HttpMethod { get; }

        /// <summary>
        /// How the http method is used in the environment 
        /// </summary>
        [JsonProperty("usage")]
        [JsonConverter(typeof(StringEnumConverter), true)]
        public HttpMethodUsageRuleDto UsageRule { get; private set; }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public HttpMethodAllowanceDto(string httpMethod, HttpMethodUsageRuleDto usageRule)
        {
            // Null is rejected, but the value is not checked against known HTTP methods.
            HttpMethod = httpMethod ?? throw new ArgumentNullException(nameof(httpMethod));
            UsageRule = usageRule;
        }
    }
}
