/*
 * The create request for the Dropbox push trigger, fully defined by its generic base with the
 * Dropbox filter.
 */
using Newtonsoft.Json;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

public sealed class CreateDropboxPushTriggerDto : CreateGatewayPushTriggerRequestBaseDto<DropboxGatewayPushFilterDto>
{
}
