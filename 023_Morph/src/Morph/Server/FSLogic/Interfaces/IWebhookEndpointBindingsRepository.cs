using System.Threading.Tasks;
using Ply;
using Morph.Engine;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Interfaces;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IWebhookEndpointBindingsRepository
{
    /// <summary>
    /// Gets binding by webhook endpoint ID.
    /// </summary>
    FSharpOption<WebHookEndpointBindingEntity> GetByEndpointId(string tenantId, string endpointId);

    /// <summary>
    /// Gets all bindings for a tenant.
    /// </summary>
    WebHookEndpointBindingEntity[] GetAllByTenant(string tenantId);

    /// <summary>
    /// Deletes a binding by endpoint ID.
    /// </summary>
    Task<int> DeleteBindingAsync(string tenantId, string endpointId);

    /// <summary>
    /// Deletes bindings for endpoints not in the provided list.
    /// </summary>
    Task<int> CleanupAsync(string tenantId, string[] exceptEndpointIds);

    /// <summary>
    /// Creates the binding for the tenant or replaces the existing one, and returns the stored
    /// entity.
    /// </summary>
    WebHookEndpointBindingEntity AddOrUpdateBinding
        (string tenantId,
        AddOrUpdateWebHookBindingRequest requestData);
}
