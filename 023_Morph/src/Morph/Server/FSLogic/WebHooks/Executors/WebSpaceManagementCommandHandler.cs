/*
 * Handles web space management commands: creating and patching web spaces, and adding or
 * batch-deleting allow-list and block-list domains. Each interface method first requires a
 * configured gateway tenant id, then looks up the target space. It then opens a configurations
 * database scope and awaits a matching body method, passing it the tenant id, space and scope. The
 * scope is disposed once that awaited call completes or throws. A helper switches the web
 * automation feature back on when it is off, then pairs a stored web space entity with its gateway
 * record.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Components.JsonSchemaEngine;
using Morph.Server.FSLogic.Infra;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.WebHookGateway.WebSpaceManagement;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.BizRules;
using Morph.Server.FSLogic.Models.Gateway;
using Morph.Server.FSLogic.Models.PubSubEvents;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Spaces.WebAutomation;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebHookGateway.Validators;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.Models.WebTasks.Automation;
using Morph.Server.FSLogic.Services.Spaces;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.WebHooks.Executors;

public partial class WebSpaceManagementCommandHandler : IWebSpaceManagementCommandHandler
{
    /// <summary>
    /// Turns web automation back on for the space only when its switch reports disabled, using the
    /// initiator context. The aggregate is then built from the entity and gateway record whether or
    /// not a restart happened.
    /// </summary>
    private async Task<WebSpaceAggregated> EnsureWebAutomationAndAggregate(InitiatorContext initiatorContext, IServerSpace space, GatewayWebSpace gatewayWebSpace, WebSpaceEntity entity)
    {
        if (!space.SpaceFeatures.WebAutomation.@switch.IsEnabled)
        {
            RestartWebAutomationFeature(initiatorContext, space);
        }
        return new(webSpace: entity, webSpaceGateway: gatewayWebSpace);
    }


    async Task<WebSpaceAggregated> IWebSpaceManagementCommandHandler.CreateWebSpace(InitiatorContext initiatorContext, CreateWebSpace command, CancellationToken cancellationToken)
    {
        // The property pattern matches only a non-null option holding a non-null string. An absent
        // tenant id falls through to the "Gateway not configured" exception, so no space lookup
        // happens without a tenant.
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            // A failed lookup gives no match and falls through to the "not found" exception naming
            // the requested id.
            if (spacesService.TryGetSpace(command.spaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                // Awaiting inside the using block keeps the scope open until the body finishes.
                // Returning the task without awaiting it would dispose the scope while the body
                // might still be using it.
                return await CreateWebSpaceBody(initiatorContext, command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.spaceId} not found");
        }

        throw new Exception($"Gateway not configured");
    }

    /// <summary>
    /// Unlike creation, the result is an F# Result, so the body can return a failure as an Error
    /// value. A missing tenant id or space still throws instead.
    /// </summary>
    async Task<FSharpResult<WebSpaceAggregated, object>> IWebSpaceManagementCommandHandler.PatchWebSpace(InitiatorContext initiatorContext, PatchWebSpace command, CancellationToken cancellationToken)
    {
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            // The web space id is passed straight to the space lookup, so a web space is found by
            // the same id as its server space.
            if (spacesService.TryGetSpace(command.webSpaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                return await PatchWebSpaceBody(command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.webSpaceId} not found");
        }

        throw new Exception($"Gateway not configured");
    }

    /// <summary>
    /// Adds one domain to the web space's allow list. The tenant, space and scope checks run in the
    /// same order as in the other commands.
    /// </summary>
    async Task<AddWebSpacePermittedDomainOkResult> IWebSpaceManagementCommandHandler.AddWebSpaceAllowListDomain(InitiatorContext initiatorContext, AddWebSpaceAllowListDomain command, CancellationToken cancellationToken)
    {
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            if (spacesService.TryGetSpace(command.webSpaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                return await AddAllowListDomainBody(command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.webSpaceId} not found");
        }

        throw new Exception($"Gateway not configured");
    }

    /// <summary>
    /// The batch delete returns the whole aggregated web space rather than a per-domain result, so
    /// callers receive the updated state.
    /// </summary>
    async Task<WebSpaceAggregated> IWebSpaceManagementCommandHandler.BatchDeleteWebSpaceAllowListDomains(InitiatorContext initiatorContext, BatchDeleteWebSpaceAllowListDomains command, CancellationToken cancellationToken)
    {
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            if (spacesService.TryGetSpace(command.webSpaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                return await BatchDeleteAllowListBody(command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.webSpaceId} not found");
        }

        throw new Exception($"Gateway not configured");
    }

    /// <summary>
    /// The block-list add returns the same permitted-domain result type as the allow-list add.
    /// </summary>
    async Task<AddWebSpacePermittedDomainOkResult> IWebSpaceManagementCommandHandler.AddWebSpaceBlockListDomain(InitiatorContext initiatorContext, AddWebSpaceBlockListDomain command, CancellationToken cancellationToken)
    {
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            if (spacesService.TryGetSpace(command.webSpaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                return await AddBlockListDomainBody(command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.webSpaceId} not found");
        }

        throw new Exception($"Gateway not configured");
    }

    /// <summary>
    /// Mirrors the allow-list batch delete, but the matching body works on block-list domains.
    /// </summary>
    async Task<WebSpaceAggregated> IWebSpaceManagementCommandHandler.BatchDeleteWebSpaceBlockListDomains(InitiatorContext initiatorContext, BatchDeleteWebSpaceBlockListDomains command, CancellationToken cancellationToken)
    {
        if (settingsResolver.WebHookGatewaySettings.GetConfiguredTenantId() is { Value: string tenantId })
        {
            if (spacesService.TryGetSpace(command.webSpaceId) is { Value: IServerSpace space })
            {
                using IConfigurationsDbScope disposable = configurationsDbContext.CreateScope();

                return await BatchDeleteBlockListBody(command, cancellationToken, tenantId, space, disposable);
            }

            throw new Exception($"Space {command.webSpaceId} not found");
        }

        // Reached only when no tenant id is configured, whatever the requested space.
        throw new Exception($"Gateway not configured");
    }
}
