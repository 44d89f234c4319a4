/*
 * Reacts to webhook service messages by turning webhook endpoint bindings whose push action is a
 * task trigger into StartWebhookBoundTaskRequest messages. The single-message handler looks up one
 * binding by tenant and endpoint id. The two bulk handlers walk every binding of a tenant, one of
 * them filtered by space name, and log a failure for one binding instead of stopping. A trigger
 * handler is resolved from the service provider the first time a tenant/endpoint pair is seen and
 * is cached per pair, so later requests for that pair reuse the stored instance.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.FSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Exceptions;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks;

public class GatewayWebhookMessageReactiveService : IGatewayWebhookMessageReactiveService
{
  public GatewayWebhookMessageReactiveService(
    IWebHookTaskBoundService hookTaskBoundService,
    IServiceProvider serviceProvider,
    IEventBusPipe<GatewayWebhookMessageReactiveService> eventBusPipe
  )
  {
    _hookTaskBoundService = hookTaskBoundService;
    _serviceProvider = serviceProvider;
    _eventBusPipe = eventBusPipe;
  }

  /// <summary>
  /// A missing binding, or one whose action is anything other than a task trigger, is ignored
  /// without logging. Exceptions from enqueueing propagate to the caller here, unlike in the bulk
  /// handlers.
  /// </summary>
  public async Task HandleAsync(WebhookServiceMessage.WebhookMessageAppeared webhookMessageAppeared)
  {
    var webHookEndpointBindingEntityOption =
      _hookTaskBoundService.GetSingleEndpointId(webhookMessageAppeared.TenantId, webhookMessageAppeared.EndpointId);

    if (OptionExt.IsNone(webHookEndpointBindingEntityOption))
    {
      return;
    }

    // The pattern match both filters on the action type and binds the trigger, which is passed on
    // together with the binding.
    if (webHookEndpointBindingEntityOption.Value.OnPushReceivedAction is OnPushReceivedAction.TriggerTask triggerTask)
    {
      await EnqueueStartWebhookBoundTaskRequestAsync(webHookEndpointBindingEntityOption.Value, triggerTask);
    }
  }

  private async Task EnqueueStartWebhookBoundTaskRequestAsync(
    WebHookEndpointBindingEntity webHookEndpointBindingEntity,
    OnPushReceivedAction.TriggerTask triggerTask
  )
  {
    // The key lowercases and then trims both ids, so "TenantA " and "tenanta" map to the same
    // cached handler. A null id throws ArgumentNullException before any lookup.
    var dataKey = new DataKey(webHookEndpointBindingEntity.TenantId, webHookEndpointBindingEntity.EndpointId);
    // The first request for a key resolves a handler and stores it, and later requests for the
    // same key reuse the stored one.
    if (!_webHookReactiveTaskExecutors.TryGetValue(dataKey, out var executor))
    {
      executor = _serviceProvider.GetRequiredService<IWebHookTaskTriggerHandler>();
      _webHookReactiveTaskExecutors[dataKey] = executor;
    }

    await executor.EnqueueMessageAsync(new StartWebhookBoundTaskRequest(webHookEndpointBindingEntity));
    return;
  }

  /// <summary>
  /// Eligible bindings are enqueued one after another, each awaited. A failure for one binding is
  /// logged under the TriggerAll name and the loop moves on to the next binding.
  /// </summary>
  public async Task HandleAsync(WebhookServiceMessage.TriggerAll triggerAll)
  {
    var webHookEndpointBindingEntities = _hookTaskBoundService.GetAllAsEndpointIdDict(triggerAll.TenantId);
    foreach (var entityDictPair in webHookEndpointBindingEntities)
    {
      if (entityDictPair.Value.OnPushReceivedAction is OnPushReceivedAction.TriggerTask triggerTask)
      {
        try
        {
          await EnqueueStartWebhookBoundTaskRequestAsync(entityDictPair.Value, triggerTask);
        }
        catch (Exception exception)
        {
          _eventBusPipe.LogException(exception, nameof(WebhookServiceMessage.TriggerAll));
        }
      }
    }
  }

  /// <summary>
  /// Same loop as TriggerAll, but only bindings whose bound task's space name matches under
  /// SpaceBaseHelper.NormalizedNameEquals are enqueued.
  /// </summary>
  public async Task HandleAsync(WebhookServiceMessage.TriggerAllInSpace triggerAllInSpace)
  {
    var webHookEndpointBindingEntities = _hookTaskBoundService.GetAllAsEndpointIdDict(triggerAllInSpace.TenantId);
    foreach (var entityDictPair in webHookEndpointBindingEntities)
    {
      if (entityDictPair.Value.OnPushReceivedAction is OnPushReceivedAction.TriggerTask triggerTask &&
          SpaceBaseHelper.NormalizedNameEquals(triggerTask.boundTask.SpaceName, triggerAllInSpace.SpaceName))
      {
        try
        {
          await EnqueueStartWebhookBoundTaskRequestAsync(entityDictPair.Value, triggerTask).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
          _eventBusPipe.LogException(exception, nameof(WebhookServiceMessage.TriggerAllInSpace));
        }
      }
    }
  }

  /// <summary>
  /// Key of the handler cache. As a struct without its own equality members, it compares by its two
  /// normalised string fields.
  /// </summary>
  private struct DataKey
  {
    public DataKey(string tenantId, string endpointId)
    {
      // The null-conditional chain yields null for a null id, and the coalesce turns that into
      // ArgumentNullException.
      TenantId = tenantId?.ToLowerInvariant()?.Trim() ?? throw new ArgumentNullException(nameof(tenantId));
      EndpointId = endpointId?.ToLowerInvariant()?.Trim() ?? throw new ArgumentNullException(nameof(endpointId));
    }

    public string TenantId;
    public string EndpointId;
  }

  private readonly IWebHookTaskBoundService _hookTaskBoundService;
  private readonly IServiceProvider _serviceProvider;
  private readonly IEventBusPipe<GatewayWebhookMessageReactiveService> _eventBusPipe;
  /// <summary>
  /// Holds one trigger handler per normalised tenant/endpoint pair. It is filled lazily by
  /// EnqueueStartWebhookBoundTaskRequestAsync, and this class only adds entries.
  /// </summary>
  private Dictionary<DataKey, IWebHookTaskTriggerHandler> _webHookReactiveTaskExecutors = new();
}
