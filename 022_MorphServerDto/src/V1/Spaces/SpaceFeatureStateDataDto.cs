/*
 * Models a feature's state as one of four nested subclasses, each returning a fixed Type string;
 * only the error state carries extra data, an array of SpaceFeatureErrorDto.
 */
using Newtonsoft.Json;

using System;

namespace Morph.Server.Dto.V1.Spaces
{
    public abstract class SpaceFeatureStateDataDto
    {

        public class Initializing : SpaceFeatureStateDataDto
        {
            public override string Type => "initializing";
        }

        public class Operational : SpaceFeatureStateDataDto
        {
            public override string Type => "operational";
        }

        public class Disabled : SpaceFeatureStateDataDto
        {
            public override string Type => "disabled";
        }

        public class Error : SpaceFeatureStateDataDto
        {
            public override string Type => "error";

            [JsonProperty("errors")]
            public SpaceFeatureErrorDto[] Errors { get; set; }

            /// <summary>
            /// A null array is rejected, while an empty one is accepted.
            /// </summary>
            public Error(SpaceFeatureErrorDto[] errors)
            {
                Errors = errors ?? throw new ArgumentNullException(nameof(errors));
            }
        }

        /// <summary>
        /// Kept out of the JSON here; SpaceFeatureStateDto writes it as "type" next to the data.
        /// </summary>
        [JsonIgnore]
        public abstract string Type { get; }
    }
}
