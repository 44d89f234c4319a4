/*
 * Starts authorization for a gateway push trigger from its configuration, initialization
 * parameters and server job, returning the initialization response asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces.Triggers;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IGatewayPushTriggerAuthorizationClient
{
    Task<AuthorizationInitializationResponse> InitializeAuthorizationAsync(GatewayPushConfiguration configuration,
        GatewayPushAuthorizationInitParams initParams,
        ServerJob serverJob,
        CancellationToken ct);
}
