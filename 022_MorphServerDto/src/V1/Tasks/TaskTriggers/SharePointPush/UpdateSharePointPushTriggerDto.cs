/*
 * Update request for a SharePoint push trigger, adding partition id, partition name and watch
 * folder to the generic gateway push update base.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;

public sealed class UpdateSharePointPushTriggerDto : UpdateGatewayPushTriggerRequestBaseDto<
    SharePointGatewayPushFilterDto>
{
    [JsonProperty("partitionId")]
    public string PartitionId { get; set; }

    [JsonProperty("partitionName")]
    public string PartitionName { get; set; }

    [JsonProperty("watchFolder")]
    public string WatchFolder { get; set; }
}
