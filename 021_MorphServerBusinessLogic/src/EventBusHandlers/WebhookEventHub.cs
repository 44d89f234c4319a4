/*
 * Drives the webhook gateway integration from server and gateway events. It starts and stops the
 * gateway signal listener and asks the reactive webhook service to trigger all endpoints, those of
 * one space, or a single endpoint. The _serverStarted flag, set by ServerStartedEvent, holds back
 * space-level triggers until startup has been handled. Server start and configuration change go on
 * to start the listener and trigger everything only when the gateway settings report themselves
 * configured. Web task execution notifications are handed to a separate processing service.
 */
namespace Morph.Server.BusinessLogic.EventBusHandlers;

using Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;
using Morph.Server.BusinessLogic.Services.RealtimeWebhooks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.EventBusHandlers;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;

using System.Threading.Tasks;

public sealed class WebhookEventHub : QueuedSingleEventHandlerBase<EventBase>, IStopOnServerShutdown
{
    /// <summary>
    /// Set to true by ServerStartedEvent and never reset; only the space tasks branch reads it.
    /// </summary>
    private bool _serverStarted = false;
    private readonly IGatewayWebhookMessageReactiveService _gatewayWebhookMessageReactiveService;
    private readonly IGatewaySignalListener _gatewaySignalListener;
    private readonly IWebHookGatewaySettingResolver _settings;
    private readonly IGatewayWebTasksNotificationsProcessingService _gatewayWebTasksNotificationsProcessingService;

    public WebhookEventHub(IMailboxQueue<EventBase> queue, IServerLogger directLogger, IEventBusService eventBus,
        IGatewayWebhookMessageReactiveService gatewayWebhookMessageReactiveService,
        IGatewaySignalListener gatewaySignalListener,
        IWebHookGatewaySettingResolver settings,
        IGatewayWebTasksNotificationsProcessingService gatewayWebTasksNotificationsProcessingService
        ) : base(queue, directLogger, eventBus)
    {
        _gatewayWebhookMessageReactiveService = gatewayWebhookMessageReactiveService;
        _gatewaySignalListener = gatewaySignalListener;
        _settings = settings;
        _gatewayWebTasksNotificationsProcessingService = gatewayWebTasksNotificationsProcessingService;
    }

    public override async Task HandleAsync(EventBase message)
    {
        switch (message)
        {
            case SpaceTasksFeatureStateChanged msg:
                //It will be executed in perticular spaces upon event - no use in doing anything before server has started

                if (_serverStarted is false)
                {
                    return;
                }

                // A space's webhooks are triggered only when its tasks feature becomes active and
                // the gateway is configured. A change to inactive sends nothing from here.
                if (msg.Data.IsStateChangedToActive() && _settings.WebHookGatewaySettings.IsConfigured())
                {
                    await _gatewayWebhookMessageReactiveService.HandleAsync(new WebhookServiceMessage.TriggerAllInSpace(_settings.WebHookGatewaySettings.TenantId.Value, msg.SpaceName))
                        .ConfigureAwait(false);

                }

                break;

            case WebhookReceivedEvent @event:
                // The message uses the tenant and endpoint ids carried by the event, not the
                // tenant from the configured settings.
                await _gatewayWebhookMessageReactiveService.HandleAsync(new WebhookServiceMessage.WebhookMessageAppeared(@event.TenantId, @event.EndpointId))
                    .ConfigureAwait(false);
                break;
            case ExternalWebTaskExecutionNotificationEvent exwebtask:
                await _gatewayWebTasksNotificationsProcessingService.EnqueueNotification(exwebtask.EventData)
                        .ConfigureAwait(false);
                break;
            case ServerStartedEvent:
                // The flag is set before the configuration check. Later space feature changes
                // therefore get past the startup guard even when the gateway is not configured,
                // and then stop at their own configuration check.
                _serverStarted = true;
                if (!_settings.WebHookGatewaySettings.IsConfigured())
                {
                    return;
                }

                // The listener is started first, and then every endpoint of the configured tenant
                // is triggered once.
                await _gatewaySignalListener.StartAsync().ConfigureAwait(false);
                await _gatewayWebhookMessageReactiveService.HandleAsync(new WebhookServiceMessage.TriggerAll(_settings.WebHookGatewaySettings.TenantId.Value)).ConfigureAwait(false);

                break;

            case GatewayHardReconnectOccuredEvent re:

                // A hard reconnect for any tenant other than the configured one triggers nothing.
                if (re.TenantId == _settings.WebHookGatewaySettings.TenantId.AsNullableString())
                {
                    await _gatewayWebhookMessageReactiveService.HandleAsync(new WebhookServiceMessage.TriggerAll(_settings.WebHookGatewaySettings.TenantId.Value)).ConfigureAwait(false);
                }

                break;
            case GatewayConfigurationChanged:
                // The listener is always stopped first, so switching to an unconfigured gateway
                // leaves it stopped. With a configured gateway it is restarted and all endpoints
                // are triggered again.
                await _gatewaySignalListener.StopAsync().ConfigureAwait(false);

                if (!_settings.WebHookGatewaySettings.IsConfigured())
                {
                    return;
                }

                await _gatewaySignalListener.StartAsync().ConfigureAwait(false);
                await _gatewayWebhookMessageReactiveService.HandleAsync(new WebhookServiceMessage.TriggerAll(_settings.WebHookGatewaySettings.TenantId.Value)).ConfigureAwait(false);
                break;
            case GatewayEndpointTaskBoundChangedEvent tbce:
                // A change in an endpoint's task binding is handled exactly like
                // WebhookReceivedEvent for that tenant and endpoint.
                await _gatewayWebhookMessageReactiveService
                    .HandleAsync(new WebhookServiceMessage.WebhookMessageAppeared(tbce.TenantId, tbce.EndpointId))
                    .ConfigureAwait(false);
                break;
            default:
                break; //Do nothing
        }
    }

    public override Type[] KnownMessageTypes => new[] { typeof(WebhookReceivedEvent), typeof(ServerStartedEvent), typeof(GatewayConfigurationChanged), typeof(GatewayEndpointTaskBoundChangedEvent), typeof(GatewayHardReconnectOccuredEvent), typeof(SpaceTasksFeatureStateChanged), typeof(ExternalWebTaskExecutionNotificationEvent) };
}
