/*
 * Pulls pending push messages for one webhook from the gateway and republishes each as a trigger
 * notification event. Callers hand ProcessTriggerWebhookRequest values to EnqueueMessageAsync,
 * which only puts them in a mailbox; the constructor registers this handler as that mailbox's
 * consumer through SetConsumer. HandleAsync resolves the webhook's gateway secret from the global
 * registry and fetches a batch of messages, with the fetch and the acknowledgement sharing one
 * 45-second timeout. It then enqueues one notification event per message and acknowledges the
 * whole batch as completed. A failure event is published when the gateway reports a partial quota
 * result or when processing throws.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public class TriggerWebhookHandler : ICanConsumeAsync<ProcessTriggerWebhookRequest>, ITriggerWebhookHandler
{
  public TriggerWebhookHandler(
    IEventBusPipe<TriggerWebhookHandler> eventBusPipe,
    ITriggerWebhookMailbox triggerWebhookMailbox,
    IWebHookGatewayMessagesService webHookGatewayMessagesService,
    IInitiatorContextFactory initiatorContextFactory,
    IGlobalWebhookRegistry globalWebhookRegistry
  )
  {
    _eventBusPipe = eventBusPipe;
    _triggerWebhookMailbox = triggerWebhookMailbox;
    _webHookGatewayMessagesService = webHookGatewayMessagesService;
    _initiatorContextFactory = initiatorContextFactory;
    _globalWebhookRegistry = globalWebhookRegistry;
    // The handler becomes the mailbox's consumer as soon as it is constructed, before any request
    // can be enqueued through it.
    _triggerWebhookMailbox.SetConsumer(this);
  }

  public async Task HandleAsync(ProcessTriggerWebhookRequest request)
  {
    if (request == null) throw new ArgumentNullException(nameof(request));

    // Events are marked as system-initiated by this tenant's webhook. The context is built before
    // the try block so that both failure handlers can attach it to their events.
    var initiatorContext =
      _initiatorContextFactory.ForSystem(InitiatorSystemSubtype.NewWebHook(request.TenantId, request.WebhookId));

    var sessionId = Guid.Empty.ToString("N");
    var startTime = DateTime.UtcNow;
    _eventBusPipe.LogDebug($"Processing webhook request - EndpointId: {request.WebhookId}, StartTime: {startTime:yyyy-MM-dd HH:mm:ss.fff}");

    // The gateway fetch and the acknowledgement share this token, so 45 seconds bounds both calls
    // together. The source is disposed when HandleAsync returns.
    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));

    try
    {
      var entryResult = _globalWebhookRegistry.GetWebhookEntry(request.WebhookId);

      // An id unknown to the registry ends processing with a warning only. Nothing is fetched and
      // no failure event is published.
      if (OptionExt.IsNone(entryResult))
      {
        _eventBusPipe.LogWarn($"Webhook {request.WebhookId} not found in global registry");
        return;
      }

      var gatewayReference = entryResult.Value.GatewayReference;

      var messagesRequest = new WebHookGetMessagesRequest(10, false, sessionId);
      // The gateway is addressed by the webhook id together with the secret stored in the registry
      // entry.
      var gatewayEndpointLink = new GatewayEndpointLink(request.WebhookId, gatewayReference.WebhookSecret);
      
      _eventBusPipe.LogDebug($"Retrieving messages for webhook {request.WebhookId} from gateway");
      
      var retrievalStartTime = DateTime.UtcNow;
      var getMessagesResponse =
        await _webHookGatewayMessagesService.GetMessagesAsync(messagesRequest, gatewayEndpointLink, cts.Token)
                                           .ConfigureAwait(false);

      var retrievalDuration = DateTime.UtcNow - retrievalStartTime;
      _eventBusPipe.LogDebug($"Message retrieval completed in {retrievalDuration.TotalMilliseconds}ms for webhook {request.WebhookId}");

      WebHookMessageEnvelope[] messages = null;
      string errorMessage = null;

      // Maps the response to messages and an optional error text. OK gives messages and no error.
      // A partial quota result gives messages plus an error. Any other response gives no messages,
      // with an error text set only when it is flagged as quota-exceeded or too-many-requests.
      switch (getMessagesResponse)
      {
        case WebHookGetMessagesResponse.OK ok:
          messages = ok.values;
          break;
        case WebHookGetMessagesResponse.PartialResultQuotaExceeded quotaExceeded:
          messages = quotaExceeded.values;
          _eventBusPipe.LogWarn($"Partial result for webhook {request.WebhookId} due to quota exceeded");
          errorMessage = "Partial result due to quota exceeded";
          break;
        default:
          if (getMessagesResponse.IsQuotaExceeded)
          {
            _eventBusPipe.LogWarn($"No messages retrieved for webhook {request.WebhookId} due to quota exceeded");
            errorMessage = "No messages retrieved due to quota exceeded";
          }
          else if (getMessagesResponse.IsTooManyRequests)
          {
            _eventBusPipe.LogWarn($"Too many requests for webhook {request.WebhookId}");
            errorMessage = "Too many requests - rate limit exceeded";
          }
          break;
      }

      // A null or empty result skips events, acknowledgement and the failure event alike. A quota
      // or rate-limit response without messages therefore only logs a warning and a debug line.
      if (messages is { Length: > 0 })
      {
        foreach (var message in messages)
        {
          // A failure to enqueue one message is logged, and the loop continues so the remaining
          // messages still get their events.
          try
          {
            _eventBusPipe.EnqueueEvent(new GatewayPushTriggerNotificationEvent(
              initiatorContext,
              request.TenantId,
              request.WebhookId,
              message
            ));
            _eventBusPipe.LogDebug($"Trigger webhook notification enqueued for webhook {request.WebhookId}");
          }
          catch (Exception exception)
          {
            _eventBusPipe.LogException(exception,
              $"Failed to process trigger webhook message for webhook {request.WebhookId}");
          }
        }

        // Every fetched message is acknowledged with AcknowledgmentSignal.Completed, including one
        // whose event enqueue threw above.
        var acknowledgeRequest = new WebHookAcknowledgeMessagesRequest(
          messages.Select(m => new WebHookMessageAcknowledgment(m.Id, AcknowledgmentSignal.Completed)).ToArray(),
          sessionId
        );

        var ackResult =
          await _webHookGatewayMessagesService.AcknowledgeMessagesAsync(acknowledgeRequest, gatewayEndpointLink,
            cts.Token).ConfigureAwait(false);

        _eventBusPipe.LogDebug($"ACK sent for {messages.Length} messages from webhook {request.WebhookId}");
        
        var totalDuration = DateTime.UtcNow - startTime;
        _eventBusPipe.LogDebug($"Webhook processing completed - EndpointId: {request.WebhookId}, Messages: {messages.Length}, TotalDuration: {totalDuration.TotalMilliseconds}ms");
        
        // Only a partial quota result reaches this point with errorMessage set. Its failure event
        // follows the notification events of the same batch.
        if (errorMessage != null)
        {
          
          _eventBusPipe.EnqueueEvent(new GatewayPushTriggerNotificationFailureEvent(
              initiatorContext,
              request.TenantId,
              request.WebhookId,
              errorMessage
            )
          );

          _eventBusPipe.LogDebug($"FailureEvent sent for webhook {request.WebhookId}");
        }
      }
      else
      {
        var duration = DateTime.UtcNow - startTime;
        _eventBusPipe.LogDebug($"No messages to process for webhook {request.WebhookId}, Duration: {duration.TotalMilliseconds}ms");
      }
    }
    catch (OperationCanceledException ex) when (cts.IsCancellationRequested)
    {
      // The when filter catches only cancellations raised after this method's own 45-second token
      // fired. Other OperationCanceledExceptions fall through to the general handler, which
      // publishes the exception message instead of this fixed text.
      _eventBusPipe.LogException(ex, $"Failed to process trigger webhook for webhook {request.WebhookId}");
      _eventBusPipe.EnqueueEvent(new GatewayPushTriggerNotificationFailureEvent(
          initiatorContext,
          request.TenantId,
          request.WebhookId,
          "Timeout or other error when retrieving messages from gateway"
        )
      );
    }
    catch (Exception ex)
    {
      // Any other failure, including one from the registry lookup or the acknowledgement, is
      // logged and published as a failure event carrying the exception message. Nothing is
      // rethrown to the caller.
      _eventBusPipe.LogException(ex, $"Failed to process trigger webhook for webhook {request.WebhookId}");
      _eventBusPipe.EnqueueEvent(new GatewayPushTriggerNotificationFailureEvent(
          initiatorContext,
          request.TenantId,
          request.WebhookId,
          ex.Message
        )
      );
    }
  }

  /// <summary>
  /// Only logs the failed request; it neither retries nor publishes a failure event.
  /// </summary>
  public async Task HandleException(ProcessTriggerWebhookRequest value, Exception ex)
  {
    _eventBusPipe.LogException(ex, $"Failed to handle trigger webhook processing for webhook '{value.WebhookId}'");
    await Task.CompletedTask;
  }

  /// <summary>
  /// Only places the request in the mailbox; this method never calls HandleAsync itself.
  /// </summary>
  public async Task EnqueueMessageAsync(ProcessTriggerWebhookRequest request)
  {
    await _triggerWebhookMailbox.EnqueueAsync(request).ConfigureAwait(false);
  }

  private readonly IEventBusPipe<TriggerWebhookHandler> _eventBusPipe;
  private readonly ITriggerWebhookMailbox _triggerWebhookMailbox;
  private readonly IWebHookGatewayMessagesService _webHookGatewayMessagesService;
  private readonly IInitiatorContextFactory _initiatorContextFactory;
  private readonly IGlobalWebhookRegistry _globalWebhookRegistry;
}

/// <summary>
/// Carries the binding whose bound task is to be started. A null binding throws at construction.
/// </summary>
public class StartWebhookBoundTaskRequest
{
  public WebHookEndpointBindingEntity EndpointBindingEntity { get; }

  public StartWebhookBoundTaskRequest(WebHookEndpointBindingEntity endpointBindingEntity)
  {
    EndpointBindingEntity = endpointBindingEntity ?? throw new ArgumentNullException(nameof(endpointBindingEntity));
  }
}

/// <summary>
/// Unlike StartWebhookBoundTaskRequest, this class has no null checks. HandleAsync uses both ids as
/// given for the registry lookup, the initiator context and the events.
/// </summary>
public class ProcessTriggerWebhookRequest
{
  public string TenantId { get; }
  public string WebhookId { get; }

  public ProcessTriggerWebhookRequest(string tenantId, string webhookId)
  {
    TenantId = tenantId;
    WebhookId = webhookId;
  }
}
