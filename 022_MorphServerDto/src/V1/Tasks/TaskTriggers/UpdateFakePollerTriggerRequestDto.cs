/*
 * Update request for a fake poller trigger, with the same shape as the create request.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class UpdateFakePollerTriggerRequestDto :
    CreateOrUpdateConnectorTriggerRequestBaseDto<FakePollerFilterDto>
{
}
