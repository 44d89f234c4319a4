/*
 * Base for per-feature settings that adds the "enabled" flag, which is false until set.
 */
using Morph.Server.Dto.Validators;
using Newtonsoft.Json;


namespace Morph.Server.Dto.V1.Spaces
{
    public abstract class SpaceFeatureConfigurationBaseDto
    {
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }
    }
}
