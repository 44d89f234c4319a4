using System.Threading;
using System.Threading.Tasks;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushTriggerManagementClient
{
    /// <summary>
    /// Fetches several triggers at once; TryGet gives None when a trigger is missing.
    /// </summary>
    Task<GatewayPushTrigger[]> GetByIdsAsync(GatewayReference[] references, CancellationToken ct);
    Task<FSharpOption<GatewayPushTrigger>> TryGet(GatewayReference reference, CancellationToken ct);
    /// <summary>
    /// Creation and ConfigureAsync return result objects rather than the trigger itself.
    /// </summary>
    Task<CreateGatewayPushTriggerResult> CreateAsync(CreateGatewayPushTriggerRequest request, CancellationToken ct);

    /// <summary>
    /// Configure a GatewayPush trigger. This overwrites the entire webhook configuration including authorization
    /// parameters, manual mode, and execution settings. If <paramref name="request"/> has no AuthorizationParameters,
    /// or if AuthorizationParameters is Manual, authorization tokens will be removed.
    /// </summary>
    /// <param name="request">The request containing the configuration to apply.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The configuration result after applying changes.</returns>
    Task<UpdateGatewayPushTriggerResult> ConfigureAsync(UpdateGatewayPushTriggerRequest request, CancellationToken ct);
    /// <summary>
    /// Remove returns nothing, while the other state changes return the updated trigger.
    /// </summary>
    Task RemoveAsync(GatewayReference reference, CancellationToken ct);
    Task<GatewayPushTrigger> DeauthorizeAsync(GatewayReference reference, CancellationToken ct);
    Task<GatewayPushTrigger> EnableAsync(GatewayReference reference, CancellationToken ct);
    Task<GatewayPushTrigger> DisableAsync(GatewayReference reference, CancellationToken ct);
    Task<GatewayPushTrigger> RestartAsync(GatewayReference reference, CancellationToken ct);
}
