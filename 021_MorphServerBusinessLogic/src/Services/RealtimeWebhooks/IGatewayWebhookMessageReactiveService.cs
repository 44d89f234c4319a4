/*
 * Handles three webhook service messages through separate overloads: a single message that has
 * appeared, trigger all, and trigger all within one space.
 */
namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public interface IGatewayWebhookMessageReactiveService
{
    Task HandleAsync(WebhookServiceMessage.WebhookMessageAppeared webhookMessageAppeared);
    Task HandleAsync(WebhookServiceMessage.TriggerAll triggerAll);
    Task HandleAsync(WebhookServiceMessage.TriggerAllInSpace triggerAllInSpace);
}
