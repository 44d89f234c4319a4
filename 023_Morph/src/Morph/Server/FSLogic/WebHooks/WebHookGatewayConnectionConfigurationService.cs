/*
 * Changes a gateway connection's configuration by binding the requested gateway web space for the
 * initiator. External initiators are refused before any binding happens.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.Sql.Services;

namespace Morph.Server.FSLogic.WebHooks;

/// <summary>
///     Configures information about existing connections
/// </summary>
public partial class WebHookGatewayConnectionConfigurationService(
    IGatewaysRepository authenticationRepository
    , IConfigurationsDbScope configurationsDbScope
    , IWebSpaceBindingService webSpaceBindingService
) : IWebHookGatewayConnectionConfigurationService
{
    /// <summary>
    /// </summary>
    /// <param name="initiator"></param>
    /// <param name="r"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<Unit> ChangeConnectionConfigurationAsync(InitiatorContext initiator, ChangeGatewayConnectionRequest r, CancellationToken cancellationToken)
    {
        // This guard runs first, so an external initiator is rejected with an exception and no
        // binding happens.
        if (initiator.IsExternal)
            throw new Exception($"[{nameof(ChangeConnectionConfigurationAsync)}] An external call to this service is forbidden");

        // The binding is awaited before returning, so a failure or cancellation in it reaches the
        // caller.
        await webSpaceBindingService.BindAsync(initiator, r.gatewayWebSpaceFqn, cancellationToken);

        // F# represents `unit` as null, so null is the completed result.
        return null!;
    }
}
