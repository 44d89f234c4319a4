/*
 * Create request for a fake poller trigger; connector name and polling interval are inherited.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class CreateFakePollerTriggerRequestDto :
    CreateOrUpdateConnectorTriggerRequestBaseDto<FakePollerFilterDto>
{
}
