using Newtonsoft.Json;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// A command of a catalog item (or a directory of commands): what it targets, the action it takes,
    /// how its parameters are filled and its options.
    /// </summary>
    public sealed class CatalogItemCommandDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("parentDirId")]
        public Guid? ParentDirId { get; set; }

        [JsonProperty("entityType")]
        public string? EntityType { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("parentId")]
        public Guid ParentId { get; set; }

        [JsonProperty("target")]
        public string? Target { get; set; }

        [JsonProperty("targetType")]
        public string? TargetType { get; set; }

        [JsonProperty("action")]
        public string? Action { get; set; }

        [JsonProperty("commandType")]
        public string? CommandType { get; set; }

        [JsonProperty("label")]
        public string? Label { get; set; }

        [JsonProperty("parameterMapping")]
        public CatalogItemCommandParameterMappingDto[]? ParameterMapping { get; set; }

        [JsonProperty("options")]
        public CatalogItemCommandOptionsDto? Options { get; set; }

        [JsonProperty("createdUTC")]
        public DateTime? CreatedUTC { get; set; }

        [JsonProperty("updatedUTC")]
        public DateTime? UpdatedUTC { get; set; }
    }

    public sealed class CatalogItemCommandOptionsDto
    {
        [JsonProperty("alwaysPromptForParameters")]
        public bool AlwaysPromptForParameters { get; set; }

        [JsonProperty("columnValueSeparator", NullValueHandling = NullValueHandling.Ignore)]
        public string? ColumnValueSeparator { get; set; }

        [JsonProperty("reloadOnCompletion")]
        public bool? ReloadOnCompletion { get; set; }
    }

    /// <summary>
    /// Where the value of one parameter of the command comes from.
    /// </summary>
    public sealed class CatalogItemCommandParameterMappingDto
    {
        [JsonProperty("parameterName")]
        public string? ParameterName { get; set; }

        [JsonProperty("value")]
        public CatalogItemCommandValueMappingDto? Value { get; set; }
    }

    public sealed class CatalogItemCommandValueMappingDto
    {
        [JsonProperty("contents")]
        public string? Contents { get; set; }

        [JsonProperty("source")]
        public string? Source { get; set; }
    }
}
