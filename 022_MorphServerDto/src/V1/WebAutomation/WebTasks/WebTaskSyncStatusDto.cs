/*
 * SyncState has no converter attribute, so Json.NET writes it as a number by default.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.WebAutomation.WebTasks;

public sealed class WebTaskSyncStatusDto
{
    [JsonProperty("syncState")]
    public WebTaskSyncStateDto SyncState { get; set; }
    
    [JsonProperty("syncErrors")]
    public WebTaskSyncErrorDto[] SyncErrors { get; set; }
}
