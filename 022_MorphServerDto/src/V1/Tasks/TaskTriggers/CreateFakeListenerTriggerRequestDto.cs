/*
 * Create request for a fake listener trigger, adding nothing to its base.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class CreateFakeListenerTriggerRequestDto :
    CreateListenerTriggerRequestBaseDto<FakeListenerFilterDto>
{
}
