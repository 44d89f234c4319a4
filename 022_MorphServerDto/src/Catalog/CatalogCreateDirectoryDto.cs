using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// A directory to create in the catalog (the 005 SDK client's copy sends it).
    /// </summary>
    public sealed class CatalogCreateDirectoryDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
