/*
 * Converts a WebHookEndpointBindingRow into a WebHookEndpointBindingEntity by calling mapEntity on
 * the repository held in @this. That field has no constructor setting it and must be assigned
 * before Invoke.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.ConfigurationsDb;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace AuthorizationStateMachines
{
    internal static class WebHookEndpointBindingMappers
    {
        internal sealed class WebHookEndpointBindingMapper : FSharpFunc<WebHookEndpointBindingRow, WebHookEndpointBindingEntity>
        {
            public WebhookEndpointBindingsRepository @this;

            public override WebHookEndpointBindingEntity Invoke(WebHookEndpointBindingRow row)
            {
                return @this.mapEntity(row);
            }
        }
    }
}
