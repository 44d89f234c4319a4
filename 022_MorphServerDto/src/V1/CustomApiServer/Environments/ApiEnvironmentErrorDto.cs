using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Environments
{
    /// <summary>
    /// Represents an error which prevents the environment from starting.
    /// </summary>
    public sealed class ApiEnvironmentErrorDto
    {
        /// <summary>
        /// Gets error text.
        /// </summary>
        [JsonProperty("errorText")]
        public string ErrorText { get; set; }
    }
}
