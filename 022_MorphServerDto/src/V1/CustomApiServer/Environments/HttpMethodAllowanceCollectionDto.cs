using Morph.Server.Dto.V1.CustomApiServer.Endpoints;
using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Collection of allowables for http methods
    /// </summary>
    public sealed class HttpMethodAllowanceCollectionDto
    {
        /// <summary>
        /// Set of values, this normalized collection refers to
        /// </summary>
        [JsonProperty("values")]
        public HttpMethodAllowanceDto[] Values { get; set; }

        /// <summary>
        /// Creates instance of the class
        /// </summary>
        public HttpMethodAllowanceCollectionDto(HttpMethodAllowanceDto[] values)
        {
            // Null throws, while an empty array is accepted to mean no method rules.
            Values = values ?? throw new ArgumentNullException(nameof(values));
        }
    }
}
