/*
 * The response shape for a Dropbox push trigger. It adds the fixed trigger type and the watched
 * folder to the push base.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

public class DropboxPushTriggerDto : PushTriggerDto<DropboxGatewayPushFilterDto>
{
	public override TriggerTypeDto TriggerType => TriggerTypeDto.DropboxPush;

	[JsonProperty("watchFolder")]
	public string? WatchFolder { get; set; }
}
