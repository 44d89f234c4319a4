/*
 * Manages identity provider integrations. It resolves users and groups through the provider chosen
 * by IdP id, enumerates providers with an enabled-only filter, and adds, updates and removes
 * providers. It also fetches providers typed and takes per-provider success and error reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ply;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models;
using IcedTasks;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces.IdP;

[Interface]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public interface IIdPIntegrationProvidersManager
{
    /// <summary>
    /// Unlike IIdPIntegration's option-returning lookups, these return the user or group directly.
    /// </summary>
    Task<IdPExtUser> ResolveUserAsync(IdPId idPId, string fullyQualifiedName, CancellationToken cancellationToken);
    Task<IdPExtGroup> ResolveGroupAsync(IdPId idPId, string fullyQualifiedName, CancellationToken cancellationToken);
    IEnumerable<IIdPIntegration> EnumerateExternal(bool enabledOnly);
    /// <summary>
    /// Includes internal providers as well as external ones.
    /// </summary>
    IEnumerable<IIdPIntegration> EnumerateExternalAndInternal(bool enabledOnly);
    IIdPIntegration[] GetResolvingSupportedProviders();
    IIdPIntegration AddProvider(IIdPCredentials credentials);
    /// <summary>
    /// Update and removal take the initiator context; AddProvider does not.
    /// </summary>
    IIdPIntegration UpdateProvider(InitiatorContext InitiatorContext, IIdPCredentials credentials);
    void RemoveProvider(InitiatorContext InitiatorContext, IdPId idPId);
    /// <summary>
    /// TryGetFor returns an option, while GetFor returns the typed provider directly.
    /// </summary>
    FSharpOption<TIdP> TryGetFor<TIdP>(IdPId idPId);
    TIdP GetFor<TIdP>(IdPId idPId);
    void OnProviderError(IdPId idPId, Exception error);
    void OnProviderSuccess(IdPId idPId);
}
