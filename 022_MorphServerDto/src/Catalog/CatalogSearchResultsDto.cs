using Newtonsoft.Json;
using CatalogSearchHitDto = Morph.DataDrivers.ExtendedMorphSdk.Dto.CatalogSearchHitDto;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// One page of catalog search results, with the total count and whether more follow.
    /// </summary>
    public sealed class CatalogSearchResultsDto
    {
        [JsonProperty("items")]
        public List<CatalogSearchResultDto> Items { get; set; } = new();

        [JsonProperty("totalItemsCount")]
        public int TotalItemsCount { get; set; }

        [JsonProperty("hasMore")]
        public bool HasMore { get; set; }
    }

    /// <summary>
    /// A catalog item found by a search, where it stands, and where the search matched it.
    /// </summary>
    public sealed class CatalogSearchResultDto
    {
        [JsonProperty("entityId")]
        public Guid EntityId { get; set; }

        [JsonProperty("directoryPath")]
        public string? DirectoryPath { get; set; }

        [JsonProperty("directoryId")]
        public Guid? DirectoryId { get; set; }

        [JsonProperty("catalogItemName")]
        public string? CatalogItemName { get; set; }

        [JsonProperty("resultTypeCode")]
        public string? ResultTypeCode { get; set; }

        [JsonProperty("searchHits")]
        public List<CatalogSearchHitDto> SearchHits { get; set; } = new();

        [JsonProperty("metric", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogComputedMetricDto? Metric { get; set; }

        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public CatalogComputedStateDto? State { get; set; }
    }

    /// <summary>
    /// The items of a catalog directory, as a browser lists them.
    /// </summary>
    public sealed class CatalogBrowseDto
    {
        [JsonProperty("items")]
        public List<CatalogEntityBrowseDto> Items { get; set; } = new();
    }

    public sealed class CatalogEntityBrowseDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("icon")]
        public string? Icon { get; set; }

        [JsonProperty("type")]
        public string? Type { get; set; }

        [JsonProperty("displayName")]
        public string? DisplayName { get; set; }

        [JsonProperty("fullPath")]
        public string? FullPath { get; set; }
    }

    /// <summary>
    /// What opening a catalog item gives: the action to take (PossibleActions) and its URL or path.
    /// </summary>
    public sealed class CatalogEvaluatedItemDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("action")]
        public string? Action { get; set; }

        [JsonProperty("evaluatedUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string? EvaluatedUrl { get; set; }

        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string? Path { get; set; }

        [JsonProperty("connector", NullValueHandling = NullValueHandling.Ignore)]
        public string? Connector { get; set; }

        [JsonProperty("partitionName", NullValueHandling = NullValueHandling.Ignore)]
        public string? PartitionName { get; set; }

        public static class PossibleActions
        {
            public const string GoToUrl = "RedirectToUrl";
            public const string OpenServerFile = nameof(OpenServerFile);
            public const string OpenServerFolder = nameof(OpenServerFolder);
        }
    }
}
