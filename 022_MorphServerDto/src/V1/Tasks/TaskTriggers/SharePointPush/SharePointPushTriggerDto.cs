/*
 * Read shape of a SharePoint push trigger: site URL, partition id and name, and a watch folder on
 * top of the push base, with TriggerType fixed to SharePointPush.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.SharePointPush;
public class SharePointPushTriggerDto : PushTriggerDto<SharePointGatewayPushFilterDto>
{
    [JsonProperty("siteUrl")]
    public string SiteUrl { get; set; }

    public override TriggerTypeDto TriggerType => TriggerTypeDto.SharePointPush;

    [JsonProperty("partitionId")]
    public string PartitionId { get; set; }

    [JsonProperty("partitionName")]
    public string PartitionName { get; set; }

    [JsonProperty("watchFolder")]
    public string WatchFolder { get; set; }
}
