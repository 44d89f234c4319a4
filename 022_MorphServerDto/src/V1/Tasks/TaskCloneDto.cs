/*
 * Holds one boolean, serialized by Newtonsoft.Json under the key includeSchedule.
 */
using Newtonsoft.Json;
namespace Morph.Server.Dto.V1.Tasks {
    public class TaskCloneDto {

        /// <summary>
        /// If the key is absent from the JSON, deserialization leaves this false.
        /// </summary>
        [JsonProperty("includeSchedule")]
        public bool IncludeSchedule { get; set; }
    }
}
