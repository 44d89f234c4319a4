/*
 * Reports the state of each stateful space feature; every property starts in the disabled state,
 * so an untouched instance shows all features disabled.
 */
using Morph.Server.Dto.V1.WebAutomation.Environment;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceFeaturesStateDto
    {
        /// <summary>
        /// By default this serializes with type "disabled" and a data object without fields,
        /// because the data's own Type is ignored.
        /// </summary>
        [JsonProperty("catalog")]
        public SpaceFeatureStateDto Catalog { get; set; } = new SpaceFeatureStateDto(new SpaceFeatureStateDataDto.Disabled());

        [JsonProperty("tasks")]
        public SpaceFeatureStateDto Tasks { get; set; } = new SpaceFeatureStateDto(new SpaceFeatureStateDataDto.Disabled());

        [JsonProperty("apiServer")]
        public SpaceFeatureStateDto ApiServer { get; set; } = new SpaceFeatureStateDto(new SpaceFeatureStateDataDto.Disabled());

        /// <summary>
        /// Uses the web automation subclass so that the gateway and web space link can be reported
        /// next to the state.
        /// </summary>
        [JsonProperty("webAutomation")]
        public WebAutomationFeatureStateDto WebAutomation { get; set; } = new WebAutomationFeatureStateDto(new SpaceFeatureStateDataDto.Disabled());

        [JsonProperty("sftpServer")]
        public SpaceFeatureStateDto SftpServer { get; set; } = new SpaceFeatureStateDto(new SpaceFeatureStateDataDto.Disabled());
    }
}
