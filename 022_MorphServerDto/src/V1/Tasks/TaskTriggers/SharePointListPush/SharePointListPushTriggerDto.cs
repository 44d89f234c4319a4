/*
 * Read shape of a SharePoint list push trigger: site URL plus partition id and name on top of the
 * push base, with TriggerType fixed to SharePointListPush.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointListPush;
public class SharePointListPushTriggerDto : PushTriggerDto<SharePointListGatewayPushFilterDto>
{
    [JsonProperty("siteUrl")]
    public string SiteUrl { get; set; }

    public override TriggerTypeDto TriggerType => TriggerTypeDto.SharePointListPush;

    [JsonProperty("partitionId")]
    public string PartitionId { get; set; }

    [JsonProperty("partitionName")]
    public string PartitionName { get; set; }
}
