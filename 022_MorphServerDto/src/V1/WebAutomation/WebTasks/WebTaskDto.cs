/*
 * The shape of one web task as sent to clients. The id, name, etag, signature flag and visibility
 * are always written. Every other member is left out of the JSON when it is null, so readers must
 * treat a missing key as null. Visibility is written as a camel-cased enum name.
 */
using Newtonsoft.Json;
using Morph.Server.Dto.V1.Projects;
using Morph.Server.Dto.Validators;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskDto
{
    [JsonProperty("webTaskId")]
    public string WebTaskId { get; set; }
		
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("etag")]
    public string Etag { get; set; }
		
    /// <summary>
    /// Whether the signature is matching this WebTask.
    /// </summary>
    [JsonProperty("isSignatureValid")]
    public bool IsSignatureValid { get; set; }

    [JsonProperty("visibility")] 
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public WebTaskVisibilityDto Visibility { get; set; }
		
    /// <summary>
    /// When null, the publicUrl key is left out entirely instead of being written as null.
    /// </summary>
    [JsonProperty("publicUrl", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskPublicUrlDto? PublicUrl { get; set; }
		
    [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
    public MessageTextDto Description { get; set; }
		
    [JsonProperty("project", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskProjectDto Project { get; set; }

    /// <summary>
    /// Each entry is a WebTaskRefDto, an id and a name, not a full WebTaskDto.
    /// </summary>
    [JsonProperty("projectSharing", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskRefDto[]? ProjectSharing { get; set; }

    [JsonProperty("parameters", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskParametersConfigurationDto Parameters { get; set; }

    [JsonProperty("resultConfiguration", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskResultConfigurationDto ResultConfiguration { get; set; }
    
    [JsonProperty("metrics", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskMetricsDto Metrics { get; set; }

    /// <summary>
    /// Holds the sync state together with a list of errors of the abstract WebTaskSyncErrorDto
    /// type.
    /// </summary>
    [JsonProperty("syncStatus", NullValueHandling = NullValueHandling.Ignore)]
    public WebTaskSyncStatusDto SyncStatus { get; set; }
}
