/*
 * Data objects for Jira issues and projects, deserialized with Newtonsoft.Json through
 * JsonPathConverter, which the attribute sets as their converter. The issue's dotted property
 * names address nested fields under versionedRepresentations. For status, only the name field is
 * kept.
 */
using Morph.DataDrivers.Integrators.JsonConverters;
using Newtonsoft.Json;

namespace Morph.DataDrivers.Jira.Dto;

[JsonConverter(typeof(JsonPathConverter))]
public class JiraIssue
{
    [JsonProperty("key")]
    public string Key { get; set; }

    [JsonProperty("versionedRepresentations.summary.1")]
    public string Summary {get; set;}

    [JsonProperty("versionedRepresentations.status.1.name")]
    public string Status {get; set;}
    
}

[JsonConverter(typeof(JsonPathConverter))]
public class JiraProject
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("key")]
    public string Key {get; set;}

    [JsonProperty("name")]
    public string Name {get; set;}
}
