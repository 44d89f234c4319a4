/*
 * Plain JSON data shapes for catalog state: CatalogStateDto pairs a value path with an array of
 * rule entries, each holding a predicate, a value and a meaning key, while CatalogComputedStateDto
 * carries a computed result with its meaning and errors. Newtonsoft.Json maps each property to the
 * name given in its attribute, and no logic or validation lives here.
 */
using Newtonsoft.Json;
using System;

namespace Morph.Server.Dto.Catalog
{
    public sealed class CatalogStateRuleDto
    {
        [JsonProperty("predicate")]
        public string? Predicate { get; set; }

        [JsonProperty("value")]
        public string? Value { get; set; }

        [JsonProperty("meaningKey")]
        public string? MeaningKey { get; set; }
    }

    public sealed class CatalogStateDto
    {
        [JsonProperty("valuePath")]
        public string? ValuePath { get; set; }

        [JsonProperty("rules")]
        public CatalogStateRuleDto[]? Rules { get; set; }
    }

    public sealed class CatalogComputedStateDto
    {
        /// <summary>
        /// Each computed field starts null and both handling flags are Ignore, so a null property
        /// is left out of the JSON instead of being written as null; for example, a result with
        /// only ValueText set serializes to that single key.
        /// </summary>
        [JsonProperty("errors", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string[]? Errors { get; set; } = null;

        [JsonProperty("failedValueText", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? FailedValueText { get; set; } = null;

        [JsonProperty("valueText", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? ValueText { get; set; } = null;

        [JsonProperty("meaningKey", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? MeaningKey { get; set; } = null;

        [JsonProperty("meaningDisplayName", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? MeaningDisplayName { get; set; } = null;

        [JsonProperty("meaningColor", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string? MeaningColor { get; set; } = null;

        [JsonProperty("lastUpdatedUTC", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? LastUpdatedUTC { get; set; } = null;
    }
}
