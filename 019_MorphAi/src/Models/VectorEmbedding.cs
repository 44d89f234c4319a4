/*
 * Holds one weighted embedding vector and the text it came from, serialized to JSON under the
 * short keys v, w and s.
 */
using Newtonsoft.Json;

namespace Morph.Ai.Models
{

    [JsonObject]
    public class VectorEmbedding
    {
        public VectorEmbedding()
        {
        }

        [JsonProperty("v")]
        public float[] Vector { get; set; }

        [JsonProperty("w")]
        public float Weight { get; set; } = 1.0f;

        [JsonProperty("s")]
        public string Source { get; set; } = string.Empty;

    }
}
