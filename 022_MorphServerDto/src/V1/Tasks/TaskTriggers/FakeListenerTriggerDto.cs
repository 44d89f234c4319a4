/*
 * Fake listener trigger that reports its trigger type as FakeListener.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class FakeListenerTriggerDto :
    ListenerTriggerDto<FakeListenerFilterDto>
{
    public override TriggerTypeDto TriggerType => TriggerTypeDto.FakeListener;
}
