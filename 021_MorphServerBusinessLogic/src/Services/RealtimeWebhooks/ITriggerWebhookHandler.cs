
/*
 * Takes a request to process a trigger webhook and enqueues it asynchronously.
 */
namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public interface ITriggerWebhookHandler
{
    Task EnqueueMessageAsync(ProcessTriggerWebhookRequest request);
}
