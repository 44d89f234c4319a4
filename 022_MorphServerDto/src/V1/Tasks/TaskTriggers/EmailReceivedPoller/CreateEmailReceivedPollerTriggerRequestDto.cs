/*
 * Request body for creating an email-received poller trigger: the connector-trigger base fields
 * plus a folder selection.
 */
using Morph.Server.Dto.V1.Tasks.TaskTriggers;

using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;

public sealed class CreateEmailReceivedPollerTriggerRequestDto : CreateOrUpdateConnectorTriggerRequestBaseDto<
    EmailReceivedPollerFilterDto> 
{
    [JsonProperty("folder")]
    public FolderDto Folder { get; set; }
}
