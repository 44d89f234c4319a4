/*
 * Groups the files and web pages feature statuses under the keys files and webPages; neither has a
 * default.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceStatelessFeaturesStatusDto
    {
        [JsonProperty("files")]
        public SpaceStatelessFeatureStatusDto Files { get; set; }

        [JsonProperty("webPages")]
        public SpaceStatelessFeatureStatusDto WebPages { get; set; }
    }
}
