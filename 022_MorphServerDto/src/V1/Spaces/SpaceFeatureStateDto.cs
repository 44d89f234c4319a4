/*
 * Wraps a feature state for JSON as a "type" string read from Data, with the state object under
 * "data".
 */
using System;
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Spaces
{

    public class SpaceFeatureStateDto
    {
        [JsonProperty("type")]
        public string Type => Data.Type;

        [JsonProperty("data")]
        public SpaceFeatureStateDataDto Data { get; set; }

        /// <summary>
        /// Null is rejected so that the Type getter can read Data.Type.
        /// </summary>
        public SpaceFeatureStateDto(SpaceFeatureStateDataDto stateDataDto)
        {
            Data = stateDataDto ?? throw new ArgumentNullException(nameof(stateDataDto));
        }
    }
}
