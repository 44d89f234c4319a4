using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;

namespace AuthorizationStateMachines;

// Moved unchanged out of AuthorizationStateMachines.2.cs (out: another version), so that the web automation feature
// resolver that reads it builds.
internal static class WebSpaceLookup
{
    internal sealed class WebSpaceByFqnQuery(GatewayWebSpaceFqn gatewayWebSpaceFqn)
    {
        /// <summary>
        /// Yields None when no web space matches the tenant and external web space id of the FQN.
        /// </summary>
        internal FSharpOption<WebSpaceEntity> Invoke(IConfigurationsDbScope context)
            => context.WebSpacesRepository.GetByExternalId(gatewayWebSpaceFqn.tenantId, gatewayWebSpaceFqn.externalWebSpaceId);
    }
}
