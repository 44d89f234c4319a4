using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.WebHooks
{
    /// <summary>The task bindings of a tenant's gateway web hook endpoints, read from the configurations store.</summary>
    public partial class WebHookTaskBoundService
    {
        /// <summary>The tenant's bindings by endpoint id.</summary>
        public IDictionary<string, WebHookEndpointBindingEntity> GetAllAsEndpointIdDict(string tenantId)
        {
            using var scope = this.dbContext.CreateScope();
            return scope.WebhookEndpointBindingsRepository.GetAllByTenant(tenantId).ToDictionary(binding => binding.EndpointId);
        }

        public FSharpOption<WebHookEndpointBindingEntity> GetSingleEndpointId(string tenantId, string endpointId)
        {
            using var scope = this.dbContext.CreateScope();
            return scope.WebhookEndpointBindingsRepository.GetByEndpointId(tenantId, endpointId);
        }
    }

    /// <summary>The binding changes of the configurations store that the task bound service makes.</summary>
    public static class WebHookEndpointBindingsStoreExtensions
    {
        /// <summary>
        /// Binds the endpoint to what a push does, or with Nothing removes its binding, and commits; whether a binding
        /// was written or removed.
        /// </summary>
        public static bool SetWebHookEndpointHasProjectAction(this IConfigurationsDbContext dbContext, WebHookEndpointBindingEntity binding,
            OnPushReceivedAction onPushReceivedAction)
        {
            using var scope = dbContext.CreateScope();
            var changed = onPushReceivedAction.IsNothing
                ? scope.WebhookEndpointBindingsRepository.DeleteBindingAsync(binding.TenantId, binding.EndpointId).GetAwaiter().GetResult() > 0
                : scope.WebhookEndpointBindingsRepository.AddOrUpdateBinding(binding.TenantId, new AddOrUpdateWebHookBindingRequest(binding.EndpointId, onPushReceivedAction)) != null;
            scope.Commit();
            return changed;
        }
    }
}
