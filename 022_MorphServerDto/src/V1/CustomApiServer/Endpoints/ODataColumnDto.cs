using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Represents odata column as defined by the endpoint
    /// </summary>
    public class ODataColumnDto : UpdateODataColumnDto
    {
        /// <summary>
        /// Represents if the column should be available via OData endpoint.
        /// </summary>
        [JsonProperty("isSelected")]
        public bool IsSelected { get; set; }

        /// <summary>
        /// Represents if the column is present in the result of workflow execution.
        /// </summary>
        [JsonProperty("isPresentInFile")]
        public bool IsPresent { get; set; }
    }
}
