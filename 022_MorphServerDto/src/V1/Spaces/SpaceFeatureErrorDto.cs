/*
 * One feature error, serialized as errorText and errorCode, and used by the error state.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{
    public sealed class SpaceFeatureErrorDto
    {
        [JsonProperty("errorText")]
        public string ErrorText { get; set; }
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
