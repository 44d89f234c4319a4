/*
 * Update request for a SharePoint list push trigger, adding partition id and name to the generic
 * gateway push update base.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;

public sealed class UpdateSharePointListPushTriggerDto : UpdateGatewayPushTriggerRequestBaseDto<
    SharePointListGatewayPushFilterDto>
{
    [JsonProperty("partitionId")]
    public string PartitionId { get; set; }

    [JsonProperty("partitionName")]
    public string PartitionName { get; set; }
}
