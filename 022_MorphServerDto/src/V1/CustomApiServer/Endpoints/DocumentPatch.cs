/*
 * Pairs a document id with an untyped patch, serialized as "id" and "patch"; the constructor sets
 * both without checks, so either may be null.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.CustomApiServer.Endpoints
{
    public class DocumentPatch
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("patch")]
        public object Patch { get; set; }

        public DocumentPatch(string id, object patch)
        {
            Id = id;
            Patch = patch;
        }
    }
}
