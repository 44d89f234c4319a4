/*
 * Enqueues a request to start a task bound to a webhook, asynchronously.
 */
namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public interface IWebHookTaskTriggerHandler
{
    Task EnqueueMessageAsync(StartWebhookBoundTaskRequest request);
}
