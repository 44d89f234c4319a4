/*
 * Broad trigger categories: poller, listener, scheduler or gateway push.
 */
namespace Morph.Server.Dto.V1.Tasks.TaskTriggers
{
    public enum TriggerKindDto
    {
        Poller = 0,
        Listener = 1,
        Scheduler = 2,
        GatewayPush = 3
    }
}
