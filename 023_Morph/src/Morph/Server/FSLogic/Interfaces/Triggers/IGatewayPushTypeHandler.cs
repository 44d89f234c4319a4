using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.WebHook.Client;
using Morph.WebHook.ApiModels;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushTypeHandler
{
    GatewayPushType GatewayPushType { get; }
    WebHookType WebhookType { get; }

    string DisplayName { get; }

    /// Type of the WebSDK DTO configuration class for this type
    Type DtoConfigurationType { get; }

    /// Type of the domain configuration class for this type
    Type ConfigurationType { get; }

    /// Maps WebSDK API DTO to domain model
    GatewayPushTriggerData MapFromDto(WebHookConfigDto configDto);

    /// Configures the WebHook using the appropriate DTO from data
    Task<WebHookResponseDto> ConfigureAsync(GatewayPushTriggerData data,
        IWebHookClient client,
        string webhookId,
        CancellationToken ct);

    /// Restarts a WebHook using its current configuration
    Task<WebHookResponseDto> RestartAsync(IWebHookClient client,
        string webhookId,
        CancellationToken ct);

    /// Auth initialization primarily for protected endpoints
    Task InitializeAuthorizationAsync(GatewayPushConfiguration config,
        GatewayPushAuthorizationInitParams initParams,
        IWebHookClient client,
        string webhookId,
        CancellationToken ct);

    /// Converts GatewayPushConfiguration (wire-level) to GatewayPushTriggerData (domain-level)
    GatewayPushTriggerData ConvertConfig(GatewayPushConfiguration config);

    /// This function deserializes the <see cref="GatewayPushTrigger"/> from the server
    /// and then combines it with the existing <see cref="GatewayPushTrigger"/>'s AuthorizationParameters if they exist.
    /// If the incoming trigger has no AuthorizationParameters, it returns an equal configuration.
    GatewayPushConfiguration BuildSyncedConfig(GatewayPushTrigger trigger,
        GatewayPushConfiguration existingConfig,
        GatewayReference gatewayRef);
}
