/*
 * The response shape for the email polling trigger. It holds the fixed trigger type, the email
 * filter and an optional folder.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.EmailReceivedPoller;

public sealed class EmailReceivedPollerTriggerDto : PollerTriggerDto<EmailReceivedPollerFilterDto>
{
	public override TriggerTypeDto TriggerType => TriggerTypeDto.EmailReceivedPoller;

	[JsonProperty("folder")]
	public FolderDto? Folder { get; set; }
}
