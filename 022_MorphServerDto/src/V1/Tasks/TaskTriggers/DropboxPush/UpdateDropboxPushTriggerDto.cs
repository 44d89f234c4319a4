using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

/// <summary>
/// The update request for a Dropbox push trigger. It adds an optional watch folder to the gateway
/// base.
/// </summary>
public sealed class UpdateDropboxPushTriggerDto : UpdateGatewayPushTriggerRequestBaseDto<DropboxGatewayPushFilterDto>
{
	[JsonProperty("watchFolder")]
	public string? WatchFolder { get; set; }
}
