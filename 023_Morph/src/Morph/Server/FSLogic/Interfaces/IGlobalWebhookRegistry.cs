using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using GatewayEntry = System.Tuple<string, Morph.Server.FSLogic.Models.Triggers.GatewayReference, string>;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Handles registration of <see cref="GatewayPushConfiguration"/> webhooks
/// </summary>
public interface IGlobalWebhookRegistry
{
    /// <summary>
    /// Registers webhook for <see cref="GatewayPushConfiguration"/>
    /// </summary>
    /// <param name="space"></param>
    /// <param name="triggerConfig"></param>
    void RegisterWebhook(GatewayPushConfiguration triggerConfig, IServerSpaceLight space);
    /// <summary>
    /// Unregisters webhook by id
    /// </summary>
    /// <param name="webhookId"></param>
    bool UnregisterWebhook(string webhookId);
    /// <summary>
    /// Removes webhooks registered for given scope
    /// </summary>
    /// <param name="space"></param>
    int UnregisterWebhooksBySpace(IServerSpaceLight space);

    /// <summary>
    /// Gets info on gateway-push webhook (space and connection to consume the signal)
    /// </summary>
    /// <param name="webhookId"></param>
    FSharpOption<WebhookRegistryEntry> GetWebhookEntry(string webhookId);
    /// <summary>
    /// Gets registered webhooks for given tenant
    /// </summary>
    /// <param name="tenantId"></param>
    IEnumerable<Tuple<string,GatewayReference,string>> GetWebhooksByTenant(string tenantId);
}
