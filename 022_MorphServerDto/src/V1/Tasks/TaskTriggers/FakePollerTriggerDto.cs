/*
 * Fake poller trigger that reports its trigger type as FakePoller.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers;

public sealed class FakePollerTriggerDto :
    PollerTriggerDto<FakePollerFilterDto>
{
    public override TriggerTypeDto TriggerType => TriggerTypeDto.FakePoller;
}
