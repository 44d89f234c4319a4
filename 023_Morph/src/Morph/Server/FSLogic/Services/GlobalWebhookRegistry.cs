using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The server-wide map of gateway push webhooks: webhook id to the gateway connection and the space that consumes
    /// its signals. Each space's gateway push controller registers its triggers here; the webhook processors look a
    /// signalled webhook up here.
    /// </summary>
    public sealed class GlobalWebhookRegistry : IGlobalWebhookRegistry
    {
        private readonly ConcurrentDictionary<string, Registration> _webhooks = new ConcurrentDictionary<string, Registration>();

        /// <summary>
        /// A later registration of the same webhook id replaces the earlier one.
        /// </summary>
        public void RegisterWebhook(GatewayPushConfiguration triggerConfig, IServerSpaceLight space)
        {
            if (triggerConfig == null) throw new ArgumentNullException(nameof(triggerConfig));
            if (space == null) throw new ArgumentNullException(nameof(space));

            var reference = triggerConfig.gatewayReference;
            var entry = new WebhookRegistryEntry(reference, space.Name);
            this._webhooks[reference.webhookId] = new Registration(entry, space.NameNormalized);
        }

        public bool UnregisterWebhook(string webhookId) => webhookId != null && this._webhooks.TryRemove(webhookId, out _);

        public int UnregisterWebhooksBySpace(IServerSpaceLight space)
        {
            if (space == null) throw new ArgumentNullException(nameof(space));

            int removed = 0;
            foreach (var pair in this._webhooks.ToArray())
            {
                if (string.Equals(pair.Value.SpaceNameNormalized, space.NameNormalized, StringComparison.Ordinal)
                    && this._webhooks.TryRemove(pair.Key, out _))
                {
                    removed++;
                }
            }

            return removed;
        }

        public FSharpOption<WebhookRegistryEntry> GetWebhookEntry(string webhookId) =>
            webhookId != null && this._webhooks.TryGetValue(webhookId, out var registration)
                ? FSharpOption<WebhookRegistryEntry>.Some(registration.Entry)
                : FSharpOption<WebhookRegistryEntry>.None;

        /// <summary>
        /// Each item is the webhook id, its gateway reference and the name of the space that consumes it.
        /// </summary>
        public IEnumerable<Tuple<string, GatewayReference, string>> GetWebhooksByTenant(string tenantId) =>
            this._webhooks
                .Where(pair => string.Equals(pair.Value.Entry.GatewayReference.TenantId, tenantId, StringComparison.OrdinalIgnoreCase))
                .Select(pair => Tuple.Create(pair.Key, pair.Value.Entry.GatewayReference, pair.Value.Entry.SpaceName))
                .ToArray();

        private sealed class Registration
        {
            public Registration(WebhookRegistryEntry entry, string spaceNameNormalized)
            {
                this.Entry = entry;
                this.SpaceNameNormalized = spaceNameNormalized;
            }

            public WebhookRegistryEntry Entry { get; }

            public string SpaceNameNormalized { get; }
        }
    }
}
