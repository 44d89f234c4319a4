/*
 * Status of a feature given as enabled and error flags, plus an optional error object and banner
 * lines.
 */
using Morph.Server.Dto.Error;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public class SpaceStatelessFeatureStatusDto
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("hasErrors")]
        public bool HasErrors { get; set; }

        /// <summary>
        /// Error.Error names the type inside the Morph.Server.Dto.Error namespace, which a bare
        /// Error would resolve to here.
        /// </summary>
        [JsonProperty("error")]
        public Error.Error Error { get; set; }

        [JsonProperty("errorBanner")]
        public string[] ErrorBanner { get; set; } = new string[0];
    }
}
