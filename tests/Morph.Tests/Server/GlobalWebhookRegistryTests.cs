using System.Linq;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Services;
using Xunit;

namespace Morph.Tests.Server;

// The server-wide gateway webhook registry: a space's push trigger registers its webhook, a gateway signal is matched
// back to it by webhook id (and tenant), and closing a space drops only that space's webhooks.
public class GlobalWebhookRegistryTests
{
    sealed class Space : IServerSpaceLight
    {
        public Space(string name) { Name = name; NameNormalized = name.ToLowerInvariant(); }
        public string Name { get; }
        public string NameNormalized { get; }
    }

    sealed class PushConfig : GatewayPushConfiguration
    {
        public PushConfig(string webhookId, string tenantId)
        {
            id = CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(System.Guid.NewGuid()));
            gatewayReference = new GatewayReference(webhookId, tenantId, "secret-" + webhookId);
        }
        public override GatewayPushType GatewayPushType => GatewayPushType.DropboxPush;
    }

    [Fact]
    public void Registered_webhook_is_matched_to_a_signal_and_dropped_with_its_space()
    {
        var registry = new GlobalWebhookRegistry();
        var sales = new Space("Sales");
        registry.RegisterWebhook(new PushConfig("wh-1", "acme"), sales);
        registry.RegisterWebhook(new PushConfig("wh-2", "acme"), new Space("Ops"));

        var entry = registry.GetWebhookEntry("wh-1");
        Assert.True(entry != null);
        Assert.Equal("Sales", entry.Value.SpaceName);
        Assert.Equal("secret-wh-1", entry.Value.GatewayReference.WebhookSecret);
        Assert.Null(registry.GetWebhookEntry("wh-3"));
        Assert.Equal(new[] { "wh-1", "wh-2" }, registry.GetWebhooksByTenant("ACME").Select(t => t.Item1).OrderBy(x => x));
        Assert.Empty(registry.GetWebhooksByTenant("other"));

        Assert.Equal(1, registry.UnregisterWebhooksBySpace(new Space("SALES")));
        Assert.Null(registry.GetWebhookEntry("wh-1"));
        Assert.True(registry.UnregisterWebhook("wh-2"));
        Assert.False(registry.UnregisterWebhook("wh-2"));
    }
}
