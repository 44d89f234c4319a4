/*
 * Entry point for finished API server transactions. It drops transactions whose HTTP method is not
 * tracked or whose space has no API server module. It then sends OData transactions to OData
 * metrics, and API transactions to request samples and API metrics. In both cases it first drops
 * transactions whose endpoint is not in the module's current endpoint list. The removal methods
 * clear samples and metrics for one endpoint, or clear metric caches for a whole space.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Morph.Server.FSLogic.Models.CustomApiServer.ApiTransactions;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer.ApiTransactions;

public class ApiServerTransactionRegistryService : IApiTransactionRegistryService
{
    private readonly IApiServerModulesOrchestrator _apiServerModulesOrchestrator;
    private readonly IApiServerRequestSamplesRegistryService _apiServerRequestSamplesRegistryService;
    private readonly IApiServerRequestsMetricsService _apiServerRequestsMetricsService;
    private readonly IODataEndpointMetricsService _odataEndpointMetricsService;
    private readonly IApiServerModuleRequestMetricsManager _apiServerRequestMetricsManager;
    /// <summary>
    /// Lookups ignore case, so "get" matches "GET". Methods not listed here, such as OPTIONS, are
    /// not tracked.
    /// </summary>
    private IReadOnlyDictionary<string, bool> _trackedHttpMethods = new ReadOnlyDictionary<string, bool>(new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase)
    {
        { "GET", true },
        { "HEAD", true },
        { "POST", true },
        { "PUT", true },
        { "PATCH", true },
        { "DELETE", true },
    });
    
    
    public ApiServerTransactionRegistryService(IApiServerModulesOrchestrator apiServerModulesOrchestrator,
        IApiServerRequestSamplesRegistryService apiServerRequestSamplesRegistryService,
        IApiServerRequestsMetricsService apiServerRequestsMetricsService,
        IODataEndpointMetricsService odataEndpointMetricsService,
        IApiServerModuleRequestMetricsManager apiServerRequestMetricsManager)
    {
        _apiServerModulesOrchestrator = apiServerModulesOrchestrator;
        _apiServerRequestSamplesRegistryService = apiServerRequestSamplesRegistryService;
        _apiServerRequestsMetricsService = apiServerRequestsMetricsService;
        _odataEndpointMetricsService = odataEndpointMetricsService;
        _apiServerRequestMetricsManager = apiServerRequestMetricsManager;
    }

    public void RegisterEndpointTransaction(ApiServerTransaction transaction)
    {
        ArgumentNullException.ThrowIfNull(transaction, nameof(transaction));
        
        // A method missing from the table, or mapped to false, ends processing with nothing
        // recorded.
        if (!CanProcessHttpMethod(transaction.ApiTransactionRequest.httpMethod))
        {
            return;
        }
        
        // A space with no API server module records nothing.
        FSharpOption<ApiServerModule> apiServerModuleOption = _apiServerModulesOrchestrator.GetFor(transaction.SpaceName);
        if (apiServerModuleOption.IsNone())
        {
            return;
        }
        
        // The OData id is checked first, so a transaction that carries both ids counts only as
        // OData. One that carries neither is ignored.
        if (transaction.ODataEndpointId.IsSome())
        {
            RegisterODataTransaction(transaction, apiServerModuleOption.Value);
        } else if (transaction.ApiEndpointDefinition.IsSome())
        {
            RegisterApiTransaction(transaction, apiServerModuleOption.Value);
        }
    }

    private void RegisterApiTransaction(ApiServerTransaction transaction, ApiServerModule apiServerModule)
    {
        // Skip templates or 404s
        FSharpOption<ApiServerEndpoint> endpointOption =
            apiServerModule.Endpoints.TryGetEndpointOption(transaction.ApiEndpointDefinition.Value.EndpointId);
        if (endpointOption.IsNone())
        {
            return;
        }
        
        // The samples registry may still skip the transaction because of its settings, while the
        // metrics below are recorded regardless.
        _apiServerRequestSamplesRegistryService.Register(transaction, apiServerModule);
        _apiServerRequestsMetricsService.Register(transaction.SpaceName,
            transaction.ApiEndpointDefinition.Value.EndpointId, transaction.Result,
            transaction.ApiTransactionRequest.requestStartTimeUtc);
    }

    private void RegisterODataTransaction(ApiServerTransaction transaction, ApiServerModule apiServerModule)
    {
        // Value is read directly because the caller has already checked that the option IsSome.
        ODataEndpointId odataEndpointId = transaction.ODataEndpointId.Value;

        // Skip templates or 404s
        FSharpOption<ODataServerEndpoint> endpointOption =
            apiServerModule.ODataEndpoints.TryGetEndpointOption(odataEndpointId);
        if (endpointOption.IsNone())
        {
            return;
        }

        // OData transactions add no request samples; only their metrics are recorded.
        _odataEndpointMetricsService.Register(transaction.SpaceName, odataEndpointId, transaction.Result,
            transaction.ApiTransactionRequest.requestStartTimeUtc);
    }

    public void RemoveData(ApiServerModule apiServerModule, ApiEndpointId endpointId)
    {
        apiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        FSharpOption<IApiServerModuleRequestSamples> apiServerModuleRequestSamplesOption =
            _apiServerRequestSamplesRegistryService.TryGetFor(apiServerModule);
        // Samples are deleted only if the space already has a sample store.
        apiServerModuleRequestSamplesOption.MatchSome(x => x.Delete(endpointId));
        // The metrics service creates the space's metrics object if it does not have one yet, then
        // removes the endpoint from it.
        _apiServerRequestsMetricsService.Remove(apiServerModule.SpaceName, endpointId);
    }

    public void RemoveData(ApiServerModule apiServerModule, ODataEndpointId endpointId)
    {
        apiServerModule = apiServerModule ?? throw new ArgumentNullException(nameof(apiServerModule));
        _odataEndpointMetricsService.Remove(apiServerModule.SpaceName, endpointId);
    }

    /// <summary>
    /// Clears the per-space caches in the API metrics service, the OData metrics service and the
    /// metrics manager. The manager's holder is dropped without a final save.
    /// </summary>
    public void RemoveSpaceData(string spaceName)
    {
        _apiServerRequestsMetricsService.RemoveSpaceData(spaceName);
        _odataEndpointMetricsService.RemoveSpaceData(spaceName);
        _apiServerRequestMetricsManager.RemoveSpaceData(spaceName);
    }

    public void MassPurgeRequestSamples(ApiServerModule apiServerModule,  ApiTransactionResultType resultType)
    {
        FSharpOption<IApiServerModuleRequestSamples> apiServerModuleRequestSamplesOption = 
            _apiServerRequestSamplesRegistryService.TryGetFor(apiServerModule);
        // Does nothing when the space has no sample store yet.
        apiServerModuleRequestSamplesOption.MatchSome(x => x.MassPurge(resultType));
    }

    protected virtual bool CanProcessHttpMethod(string httpMethod)
    {
        if (httpMethod == null) throw new ArgumentNullException(nameof(httpMethod));
        // A null method throws rather than counting as untracked.
        return _trackedHttpMethods.TryGetValue(httpMethod, out bool res) && res;
    }
}
