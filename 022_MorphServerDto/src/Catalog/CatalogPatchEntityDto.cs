using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// The editable members of a catalog item: its name, description, icon, project and parameters, and
    /// the file, folder, dataset or link of a static item (the members of another type stay null).
    /// </summary>
    public sealed class CatalogPatchEntityDto
    {
        [JsonProperty("displayName")]
        public string? DisplayName { get; set; }

        [JsonProperty("shortDescription")]
        public string? ShortDescription { get; set; }

        [JsonProperty("icon")]
        public string? Icon { get; set; }

        [JsonProperty("projectPath")]
        public string? ProjectPath { get; set; }

        [JsonProperty("parameterNames")]
        public string[]? ParameterNames { get; set; }

        [JsonProperty("staticLinkUrl")]
        public string? StaticLinkUrl { get; set; }

        [JsonProperty("staticDatasetFileName")]
        public string? StaticDatasetFileName { get; set; }

        [JsonProperty("staticFileName")]
        public string? StaticFileName { get; set; }

        [JsonProperty("staticFileSource")]
        public string? StaticFileSource { get; set; }

        [JsonProperty("staticFileConnectorName")]
        public string? StaticFileConnectorName { get; set; }

        [JsonProperty("staticFilePartition")]
        public string? StaticFilePartition { get; set; }

        [JsonProperty("staticFolderName")]
        public string? StaticFolderName { get; set; }

        [JsonProperty("staticFolderSource")]
        public string? StaticFolderSource { get; set; }

        [JsonProperty("staticFolderConnectorName")]
        public string? StaticFolderConnectorName { get; set; }

        [JsonProperty("staticFolderPartition")]
        public string? StaticFolderPartition { get; set; }
    }
}
