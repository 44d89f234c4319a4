using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    /// <summary>
    /// A single warning, serialized under the key warningText.
    /// </summary>
    public sealed class SpaceFeatureWarningDto
    {
        [JsonProperty("warningText")]
        public string WarningText { get; set; }
    }
}
