/*
 * Handles two trigger webhook messages through separate overloads: a single message that has
 * appeared, and a request to trigger all entries with pending messages.
 */
namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public interface ITriggerWebhookProcessor
{
    Task HandleAsync(TriggerWebhookServiceMessage.TriggerWebhookMessageAppeared triggerWebhookMessageAppeared);
    Task HandleAsync(TriggerWebhookServiceMessage.TriggerAllWithPendingMessages triggerAllWithPendingMessages);
}
