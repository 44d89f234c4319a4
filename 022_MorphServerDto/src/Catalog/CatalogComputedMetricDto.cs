using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.Catalog
{
    /// <summary>
    /// Result of computing a catalog metric. A failed metric carries only Errors and FailedValueText;
    /// unset members are left out of the JSON, as for <see cref="CatalogComputedStateDto"/>.
    /// </summary>
    public sealed class CatalogComputedMetricDto
    {
        [JsonProperty("errors", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string[]? Errors { get; set; } = null;

        [JsonProperty("failedValueText", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? FailedValueText { get; set; } = null;

        [JsonProperty("mainValue", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MainValue { get; set; } = null;

        [JsonProperty("mainValueText", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? MainValueText { get; set; } = null;

        [JsonProperty("zone", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? Zone { get; set; } = null;

        [JsonProperty("thresholds", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public decimal[]? Thresholds { get; set; } = null;

        [JsonProperty("lastUpdatedUTC", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastUpdatedUTC { get; set; } = null;
    }
}
