using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    /// <summary>
    /// Represents a column available via OData endpoint as defined by the user.
    /// </summary>
    public class UpdateODataColumnDto
    {
        /// <summary>
        /// Gets or sets the column name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the column type.
        /// </summary>
        [JsonProperty("type")]
        public string? Type { get; set; }
    }
}
