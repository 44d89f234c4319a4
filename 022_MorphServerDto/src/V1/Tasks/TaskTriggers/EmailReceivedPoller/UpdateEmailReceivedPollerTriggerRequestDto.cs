/*
 * The update request for the email polling trigger. It adds an optional folder to the connector
 * trigger base.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;

public sealed class UpdateEmailReceivedPollerTriggerRequestDto : CreateOrUpdateConnectorTriggerRequestBaseDto<EmailReceivedPollerFilterDto>
{
	[JsonProperty("folder")]
	public FolderDto? Folder { get; set; }
}
