/*
 * Provides the shared create, update and delete flow for one kind of custom API endpoint, and
 * leaves the endpoint-specific steps to derived classes through abstract hooks. Each public
 * operation takes a lock keyed by the space's normalized name and loads that space's API module.
 * It then runs its checks, writes the endpoint configuration, has the derived class build a new
 * module, swaps that module in through the orchestrator and raises an event. Create and update
 * return the endpoint as read back from the replaced module, not the configuration they built
 * themselves.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ServicesModels;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

/// <summary>
/// TDefinition is limited to reference types; on update the current endpoint's definition goes to
/// the configuration writer as an option, and on create None is passed.
/// </summary>
public abstract class
    EndpointManagementServiceBase<TEndpoint, TId, TDefinition, TConfiguration, TCreate, TUpdate,
        TDelete>
    where TEndpoint : ServerEndpoint<TId, TDefinition, TConfiguration>
    where TCreate : ICreateEndpointRequest
    where TUpdate : IUpdateEndpointRequest<TId>
    where TDefinition : class
    where TDelete : IDeleteEndpointRequest<TId>
{
    protected readonly IApiServerModulesOrchestrator ApiServerModulesOrchestrator;
    protected readonly IEndpointsConfigurationsWriter<TDefinition, TConfiguration> ConfigurationsWriter;
    protected abstract string DefaultEndpointName { get; }
    protected abstract string DefaultUrlPath { get; }
    /// <summary>
    /// Keyed by the space's normalized name, so calls for the same space wait on each other; as an
    /// instance field it only coordinates calls made through this service instance.
    /// </summary>
    protected readonly AsyncNamedLock<string> EndpointManagementLock = new();

    /// <summary>
    /// Only the create path uses these names, to deduplicate the new endpoint's name.
    /// </summary>
    protected abstract string[] GetExistingEndpointNames(ApiServerModule module);

    /// <summary>
    /// Used both to load the endpoint being changed and to fetch the result from the replaced
    /// module; None in the second case makes create and update throw.
    /// </summary>
    protected abstract FSharpOption<TEndpoint> FindEndpoint(ApiServerModule module, TId id);

    protected abstract IHasDocumentVersion GetVersionSource(TEndpoint endpoint);

    protected abstract TConfiguration CreateConfiguration(
        string endpointName, string url, CustomApiEndpointToggle state,
        TCreate request);

    protected abstract TConfiguration UpdateConfiguration(
        TEndpoint currentEndpoint, string endpointName, TUpdate request);

    /// <summary>
    /// Lets create and update find the new or changed endpoint in the replaced module by the id
    /// carried in the configuration just written.
    /// </summary>
    protected abstract TId GetEndpointId(TConfiguration configuration);

    protected abstract Task<ApiServerModule> BuildModuleForCreateAsync(
        IServerSpace space, ApiServerModule existingModule,
        TConfiguration config);

    protected abstract Task<ApiServerModule> BuildModuleForUpdateAsync(
        IServerSpace space, ApiServerModule existingModule,
        TConfiguration config,
        TId replacingId);

    protected abstract Task DeleteConfigAsync(IServerSpace space,
        ApiServerModule module, TEndpoint endpoint);

    protected abstract Task<ApiServerModule> RebuildModuleAfterDelete(IServerSpace space,
        ApiServerModule module, TId id);

    protected abstract void FireCreatedEvent(InitiatorContext ctx, IServerSpace space,
        TEndpoint endpoint, ApiServerModule module);

    protected abstract void FireUpdatedEvent(InitiatorContext ctx, IServerSpace space,
        TEndpoint updated, TEndpoint previous, ApiServerModule module);

    protected abstract void FireDeletedEvent(InitiatorContext ctx, IServerSpace space,
        TEndpoint endpoint, ApiServerModule module);

    /// <summary>
    /// Called only on update; create avoids name clashes by renaming instead.
    /// </summary>
    protected abstract void FailIfDuplicate(ApiServerModule module, TUpdate request);

    protected EndpointManagementServiceBase(IApiServerModulesOrchestrator apiServerModulesOrchestrator,
        IEndpointsConfigurationsWriter<TDefinition, TConfiguration> configurationsWriter)
    {
        this.ApiServerModulesOrchestrator = apiServerModulesOrchestrator;
        this.ConfigurationsWriter = configurationsWriter;
    }

    /// <summary>
    /// The default keeps the path as given; create passes the request's path, or DefaultUrlPath
    /// when the request has none.
    /// </summary>
    protected virtual string ResolveNewUrlPath(ApiServerModule module, string desiredUrlPath) =>
        desiredUrlPath;

    /// <summary>
    /// When true, update skips the space's editing-disabled check; with the default false, every
    /// update is subject to it.
    /// </summary>
    protected virtual bool IsStateChangeOnly(TUpdate request) => false;

    /// <summary>
    /// Throws when the orchestrator has no module for the space, so every operation fails before
    /// any configuration is written.
    /// </summary>
    protected ApiServerModule GetModuleForSpace(IServerSpace serverSpace) =>
        ApiServerModulesOrchestrator.GetFor(serverSpace).ValueOrThrowException("Api module not found");

    protected void FailIfRowVersionNotMatch(IHasDocumentVersion current,
        DocumentVersionMatchCondition documentVersion)
    {
        // IfMatch passes only when the stored version equals the supplied one, NotSpecified passes
        // without comparison, and any other condition kind throws NotSupportedException.
        switch (documentVersion)
        {
            case DocumentVersionMatchCondition.IfMatch ifMatch:
                if (!current.DocumentVersion.Equals(ifMatch.documentVersion))
                {
                    throw new ApiPreconditionFailedException("Endpoint was changed");
                }

                break;
            default:
                if (!documentVersion.IsNotSpecified)
                {
                    throw new NotSupportedException();
                }

                break;
        }
    }

    protected void FailIfEndpointEditingDisabled(ApiServerModule apiServerModule,
        bool stateChangeOnly = false)
    {
        // State-only changes return before the space setting is read, so they go through even
        // where editing is disabled.
        if (stateChangeOnly /* enabling/ disabling */)
        {
            return;
        }

        if (apiServerModule.Environment.Settings.EndpointEditing.IsDisabled)
        {
            throw new Exception("Endpoints can NOT be edited in this space");
        }
    }

    protected virtual string ResolveNewEndpointName(string[] existingNames, string desiredName)
    {
        // Compares names without regard to case and applies the Paren suffix style when the
        // desired name is already taken; it is virtual so a derived class can use another scheme.
        return Sanitizer.DeduplicateIgnoreCase(existingNames, desiredName, Sanitizer.Suffix.Paren);
    }

    protected async Task<ApiServerModule> ReplaceModuleAsync(IServerSpace serverSpace, ApiServerModule newModule)
    {
        return await this.ApiServerModulesOrchestrator.ReplaceModuleAsync(serverSpace, newModule);
    }

    protected string ResolveNewEndpointName(ApiServerModule module,
        FSharpOption<string> requestedName)
    {
        // A missing name and a name that trims to empty both fall back to DefaultEndpointName
        // before deduplication.
        string request = requestedName.DefaultValue(string.Empty)
            .TrimName();
        if (string.IsNullOrEmpty(request))
        {
            request = DefaultEndpointName;
        }

        return ResolveNewEndpointName(GetExistingEndpointNames(module), request);
    }

    public async Task<TEndpoint> CreateEndpointAsync(InitiatorContext initiatorContext,
        IServerSpace serverSpace, TCreate request)
    {
        if (serverSpace == null)
        {
            throw new ArgumentNullException(nameof(serverSpace));
        }

        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Disposed when the method returns, so reading the module, writing the configuration and
        // replacing the module run as one unit for the space.
        using var _ = await EndpointManagementLock.LockAsync(serverSpace.NameNormalized);
        
        var module = GetModuleForSpace(serverSpace);
        FailIfEndpointEditingDisabled(module);

        string endpointName = ResolveNewEndpointName(module, request.EndpointName);
        // A missing path becomes DefaultUrlPath before ResolveNewUrlPath sees it, and a missing
        // state becomes Enabled.
        string url = ResolveNewUrlPath(module, request.UrlPath.DefaultValue(this.DefaultUrlPath));
        CustomApiEndpointToggle state = request.State.DefaultValue(CustomApiEndpointToggle.Enabled);

        TConfiguration config = CreateConfiguration(endpointName, url, state, request);
        // No previous definition is passed, because the endpoint did not exist before this call.
        await ConfigurationsWriter.WriteConfigurationAsync(serverSpace, module.Environment, config,
            FSharpOption<TDefinition>.None);

        var replacingModule /* even we do not rebuild - some security parameters might be changed */ =
            await BuildModuleForCreateAsync(serverSpace, module, config);
        var updatedModule = await ReplaceModuleAsync(serverSpace, replacingModule);
        // The endpoint is read again from the module returned by the orchestrator, so the caller
        // and the event both see what was actually installed.
        var createdEndpoint = FindEndpoint(updatedModule, GetEndpointId(config)).ValueOrThrowException(
            "Endpoint not found in replaced module");

        FireCreatedEvent(initiatorContext, serverSpace, createdEndpoint, updatedModule);

        return createdEndpoint;
    }

    public async Task<TEndpoint> UpdateEndpointAsync(InitiatorContext initiatorContext,
        IServerSpace serverSpace, TUpdate updateRequest)
    {
        if (serverSpace == null)
        {
            throw new ArgumentNullException(nameof(serverSpace));
        }

        if (updateRequest == null)
        {
            throw new ArgumentNullException(nameof(updateRequest));
        }

        using var _ = await EndpointManagementLock.LockAsync(serverSpace.NameNormalized);
        
        var apiServerModule = GetModuleForSpace(serverSpace);
        var upr = updateRequest;
        // A missing endpoint throws here, before any version or permission check.
        var currentEndpoint = FindEndpoint(apiServerModule, upr.Id).ValueOrThrowException(
            "Endpoint not found");
        var versionSourceOfCurrent = GetVersionSource(currentEndpoint);
        // The version is checked before editing permission, so a stale request fails with a
        // precondition error even in a space where editing is disabled.
        FailIfRowVersionNotMatch(versionSourceOfCurrent,
            upr.RowVersion);
        FailIfEndpointEditingDisabled(apiServerModule, IsStateChangeOnly(updateRequest));

        // Unlike create, the name is only trimmed, not defaulted or deduplicated; clashes are left
        // to FailIfDuplicate.
        string endpointName = upr.EndpointName.TrimName();
        FailIfDuplicate(apiServerModule, updateRequest);
        TConfiguration config = UpdateConfiguration(currentEndpoint, endpointName, updateRequest);
        
        await ConfigurationsWriter.WriteConfigurationAsync(serverSpace, apiServerModule.Environment, config,
            OptionExt.SomeIfNotNull(currentEndpoint.Definition));

        var replacingModule /* even we do not rebuild - some security parameters might be changed */ =
            await BuildModuleForUpdateAsync(serverSpace, apiServerModule, config, upr.Id);
        var updatedModule = await ReplaceModuleAsync(serverSpace, replacingModule);

        var actualModuleDefinition =
            FindEndpoint(updatedModule, GetEndpointId(config)).ValueOrThrowException(
                "Endpoint not found in replaced module");

        // The event receives both the installed endpoint and the one that was current before the
        // update.
        FireUpdatedEvent(initiatorContext, serverSpace, actualModuleDefinition, currentEndpoint, updatedModule);

        return actualModuleDefinition;
    }

    public async Task DeleteEndpointAsync(InitiatorContext initiatorContext, IServerSpace serverSpace,
        TDelete deleteRequest)
    {
        if (serverSpace == null)
        {
            throw new ArgumentNullException(nameof(serverSpace));
        }

        if (deleteRequest == null)
        {
            throw new ArgumentNullException(nameof(deleteRequest));
        }

        var dr = deleteRequest;

        using var _ = await EndpointManagementLock.LockAsync(serverSpace.NameNormalized);
        var apiServerModule = GetModuleForSpace(serverSpace);
        // Deleting an absent id returns quietly, with no version check and no event, so a repeated
        // delete does not fail.
        var currentEndpoint = FindEndpoint(apiServerModule, dr.Id);
        if (currentEndpoint.IsNone())
        {
            return;
        }

        var versionSourceOfCurrent = GetVersionSource(currentEndpoint.Value);
        FailIfRowVersionNotMatch(versionSourceOfCurrent,
            dr.RowVersion);

        // Delete has no state-only exemption, so it always honours the space's editing setting.
        FailIfEndpointEditingDisabled(apiServerModule);
        
        // The configuration is removed before the module is rebuilt without the id.
        await DeleteConfigAsync(serverSpace, apiServerModule, currentEndpoint.Value);
        var replacingModule /* even we do not rebuild - some security parameters might be changed */ =
            await RebuildModuleAfterDelete(serverSpace, apiServerModule, dr.Id);
        var updatedModule = await ReplaceModuleAsync(serverSpace, replacingModule);

        FireDeletedEvent(initiatorContext, serverSpace, currentEndpoint.Value, updatedModule);
    }
}
