using System;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Interfaces;
using System.Threading;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.BusinessLogic.Services.RealtimeWebhooks
{
    /// <summary>
    /// Routes trigger notifications to one handler per tenant and endpoint pair, creating the
    /// handler on first use and reusing it afterwards.
    /// </summary>
    public class TriggerWebhookProcessor : ITriggerWebhookProcessor
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IEventBusPipe<TriggerWebhookProcessor> _eventBusPipe;
        private readonly IGlobalWebhookRegistry _globalWebhookRegistry;
        private readonly IWebHookGatewayMessagesService _webHookGatewayMessagesService;
        /// <summary>
        /// Plain dictionary with no locking, so the handle methods are expected to run one at a
        /// time.
        /// </summary>
        private readonly Dictionary<DataKey, ITriggerWebhookHandler> _triggerWebhookHandlers = new(); // <tenant and endpoint> -> actor

        public TriggerWebhookProcessor(
            IServiceProvider serviceProvider,
            IEventBusPipe<TriggerWebhookProcessor> eventBusPipe,
            IGlobalWebhookRegistry globalWebhookRegistry,
            IWebHookGatewayMessagesService webHookGatewayMessagesService)

        {
            _serviceProvider = serviceProvider;
            _eventBusPipe = eventBusPipe;
            _globalWebhookRegistry = globalWebhookRegistry;
            _webHookGatewayMessagesService = webHookGatewayMessagesService;
        }

        public async Task HandleAsync(TriggerWebhookServiceMessage.TriggerWebhookMessageAppeared triggerWebhookMessageAppeared)
        {
            _eventBusPipe.LogDebug($"Processing TriggerWebhookMessageAppeared - TenantId: {triggerWebhookMessageAppeared.TenantId}, EndpointId: {triggerWebhookMessageAppeared.WebhookId}");

            // The key lowercases and trims both ids, so "Acme " and "acme" reach the same handler.
            var key = new DataKey(triggerWebhookMessageAppeared.TenantId, triggerWebhookMessageAppeared.WebhookId);

            if (!_triggerWebhookHandlers.TryGetValue(key, out var handler))
            {
                _eventBusPipe.LogDebug($"Creating new handler for webhook {triggerWebhookMessageAppeared.WebhookId}");
                // A handler is resolved from the container once per key and then kept for the life
                // of this processor; entries are never removed here.
                handler = _serviceProvider.GetRequiredService<ITriggerWebhookHandler>();
                _triggerWebhookHandlers[key] = handler;
            }
            else
            {
                _eventBusPipe.LogDebug($"Reusing existing handler for webhook {triggerWebhookMessageAppeared.WebhookId}");
            }

            // Enqueue lands in the handler's bounded mailbox, so under load an older queued
            // request may be dropped rather than this call waiting.
            await handler.EnqueueMessageAsync(new ProcessTriggerWebhookRequest(triggerWebhookMessageAppeared.TenantId, triggerWebhookMessageAppeared.WebhookId));
            _eventBusPipe.LogDebug($"Request enqueued for processing - EndpointId: {triggerWebhookMessageAppeared.WebhookId}");
        }


        /// <summary>
        /// Enqueues a request for every webhook with unprocessed messages that belongs to the given
        /// tenant. Failures are logged, never thrown to the caller.
        /// </summary>
        public async Task HandleAsync(TriggerWebhookServiceMessage.TriggerAllWithPendingMessages triggerAllWithPendingMessages)
        {
            _eventBusPipe.LogDebug($"Processing trigger webhooks with pending messages for tenant {triggerAllWithPendingMessages.TenantId}");
            
            try
            {
                // Get all webhooks with unprocessed messages
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(45));
                // The lookup gets 45 seconds; on timeout the outer catch logs the error and
                // nothing is enqueued.
                var webhooksWithPendingMessages = await _webHookGatewayMessagesService.GetWebHooksWithUnprocessedMessagesAsync(cts.Token).ConfigureAwait(false);
                
                if (webhooksWithPendingMessages.Length == 0)
                {
                    _eventBusPipe.LogDebug("No webhooks with pending messages found");
                    return;
                }
                
                _eventBusPipe.LogDebug($"Found {webhooksWithPendingMessages.Length} webhooks with pending messages");
                
                int processedCount = 0;
                // Each webhook has its own try block, so one failing entry does not stop the rest.
                foreach (var webhookId in webhooksWithPendingMessages)
                {
                    try
                    {
                        // This returns None if not found
                        FSharpOption<WebhookRegistryEntry> webhookEntryOption = _globalWebhookRegistry.GetWebhookEntry(webhookId);
                        if (webhookEntryOption.IsSome())
                        {
                            // we do have access to webhook, but is it for the triggered tenant?
                            if (!webhookEntryOption.Value.GatewayReference.TenantId.Equals(triggerAllWithPendingMessages.TenantId, StringComparison.OrdinalIgnoreCase))
                                continue;
                            
                            _eventBusPipe.LogDebug($"Processing webhook {webhookId} for tenant {triggerAllWithPendingMessages.TenantId}");
                            
                            var key = new DataKey(triggerAllWithPendingMessages.TenantId, webhookId);
                            if (!_triggerWebhookHandlers.TryGetValue(key, out var handler))
                            {
                                handler = _serviceProvider.GetRequiredService<ITriggerWebhookHandler>();
                                _triggerWebhookHandlers[key] = handler;
                            }

                            await handler
                                .EnqueueMessageAsync(new ProcessTriggerWebhookRequest(triggerAllWithPendingMessages.TenantId, webhookId))
                                .ConfigureAwait(false);
                                
                            // Counts only webhooks that were enqueued; skipped, missing or failed
                            // ones are left out.
                            processedCount++;
                        }
                        else
                        {
                            _eventBusPipe.LogDebug($"Webhook {webhookId} not found in global registry");
                        }
                    }
                    catch (Exception ex)
                    {
                        _eventBusPipe.LogException(ex, $"Failed to process webhook {webhookId}");
                    }
                }
                
                _eventBusPipe.LogInfo($"Processed {processedCount} trigger webhooks with pending messages for tenant {triggerAllWithPendingMessages.TenantId}");
            }
            catch (Exception ex)
            {
                _eventBusPipe.LogException(ex, $"Failed to get webhooks with unprocessed messages for tenant {triggerAllWithPendingMessages.TenantId}");
            }
        }
        
        /// <summary>
        /// Normalised key for the handler map. Null for either id throws ArgumentNullException.
        /// </summary>
        private struct DataKey
        {
            public string TenantId;
            public string WebhookId;
            public DataKey(string tenantId, string webhookId)
            {
                this.TenantId = tenantId?.ToLowerInvariant()?.Trim() ?? throw new ArgumentNullException(nameof(tenantId));
                this.WebhookId = webhookId?.ToLowerInvariant()?.Trim() ?? throw new ArgumentNullException(nameof(webhookId));
            }
        }
    }
}
